// The start program. It does the engine's part and no more: it builds the two scenes, runs two
// copies of the game (players A and B) frame by frame on the stand-ins, reads the players' actions
// from standard input and prints what a screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Host
{
    // Corners numbered by bits, x from bit 0, y from bit 1, z from bit 2 (0: -1, 1: +1). Each
    // face's verts are bottom-left, bottom-right, top-right, top-left as seen from outside; face 0
    // looks at the camera, which stands on -z looking along +z.
    static readonly int[][] FaceCorners =
    {
        new[] { 0, 1, 3, 2 }, new[] { 1, 5, 7, 3 }, new[] { 5, 4, 6, 7 },
        new[] { 4, 0, 2, 6 }, new[] { 2, 3, 7, 6 }, new[] { 4, 5, 1, 0 },
    };

    readonly TextWriter output;
    readonly PhotonCloud cloud = new PhotonCloud();
    public readonly Dictionary<string, Engine> Players = new Dictionary<string, Engine>();

    public static void Main(string[] args)
    {
        var host = new Host(Console.Out, args.Length > 0 ? int.Parse(args[0]) : (int?)null);
        host.Run(0.5f);
        string line;
        while ((line = Console.ReadLine()) != null)
            host.Do(line);
    }

    public Host(TextWriter output, int? seed)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        if (seed is int s)
            UnityEngine.Random.InitState(s);
        this.output = output;
        foreach (var name in new[] { "A", "B" })
        {
            var engine = new Engine(name, BuildScene);
            cloud.Attach(engine);
            engine.Load(0);
            Players[name] = engine;
        }
    }

    // Both games run that long, a frame each in turn.
    public void Run(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds / Engine.FrameTime); i++)
        {
            foreach (var engine in Players.Values.Where(e => !e.HasQuit))
            {
                engine.Step();
                if (engine.HasQuit)
                    output.WriteLine(engine.Name + " quit");
            }
        }
    }

    // One action, `<A|B> <action> [args]`, then both games run 0.5 s.
    public void Do(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
            return;
        if (!Players.TryGetValue(words[0], out var engine) || words.Length < 2)
        {
            Console.Error.WriteLine("not an action: " + line);
            return;
        }
        if (engine.HasQuit)
            return;
        Engine.Current = engine;
        string target = words.Length > 2 ? words[2] : "";
        switch (words[1])
        {
            case "type":
                Find<InputField>(engine, target)?.text = string.Join(" ", words.Skip(3));
                break;
            case "press":
                var button = Find<Button>(engine, target);
                PointAt(engine, button);
                Run(Engine.FrameTime);
                Engine.Current = engine;
                if (!engine.HasQuit)
                    button?.onClick.Invoke();
                break;
            case "hold":
                var trigger = Find<EventTrigger>(engine, target);
                PointAt(engine, trigger);
                Trigger(trigger, EventTriggerType.PointerDown);
                Run(float.Parse(words[3]));
                Engine.Current = engine;
                if (!engine.HasQuit)
                    Trigger(trigger, EventTriggerType.PointerUp);
                break;
            case "click":
                Click(engine, int.Parse(target), int.Parse(words[3]), int.Parse(words[4]));
                break;
            case "wait":
                Run(float.Parse(target));
                break;
            case "drop":
                cloud.Drop(engine);
                break;
            case "show":
                Show(engine);
                break;
            default:
                Console.Error.WriteLine("not an action: " + line);
                break;
        }
        Run(0.5f);
    }

    static T Find<T>(Engine engine, string name) where T : Component
    {
        var found = engine.All<T>().FirstOrDefault(c => c.gameObject.name == name);
        if (found == null)
            Console.Error.WriteLine(engine.Name + ": no " + name + " on the screen");
        return found;
    }

    // The mouse goes down on the button, as a user's does; a button fires on release.
    static void PointAt(Engine engine, UIBehaviour ui)
    {
        if (ui == null) return;
        engine.mousePosition = ui.screenRect.center;
        engine.mouseDown = true;
    }

    static void Trigger(EventTrigger trigger, EventTriggerType type)
    {
        foreach (var entry in trigger?.triggers.Where(e => e.eventID == type) ?? Enumerable.Empty<EventTrigger.Entry>())
            entry.callback.Invoke(new BaseEventData());
    }

    // Points the mouse where that grid is on this player's screen now; the next frame sees the click.
    static void Click(Engine engine, int face, int x, int y)
    {
        var model = engine.All<ModelMgr>().FirstOrDefault();
        if (model == null)
        {
            Console.Error.WriteLine(engine.Name + ": no cube on the screen");
            return;
        }
        engine.mousePosition = Camera.main.WorldToScreenPoint(model.faces[face].grids[new Vector2Int(x, y)].WorldPos);
        engine.mouseDown = true;
    }

    void Show(Engine engine)
    {
        output.WriteLine("== " + engine.Name + " scene " + engine.SceneIndex);
        foreach (var text in engine.All<Text>())
            output.WriteLine(text.gameObject.name + ": " + text.text.Replace("\n", " / "));
        var model = engine.All<ModelMgr>().FirstOrDefault();
        for (int f = 0; model != null && f < model.faces.Length; f++)
        {
            output.WriteLine("face " + f);
            for (int y = model.segment - 1; y >= 0; y--)
                output.WriteLine(new string(Enumerable.Range(0, model.segment).Select(x => Mark(model.faces[f].grids[new Vector2Int(x, y)])).ToArray()));
        }
    }

    // What the screen shows at a grid: the piece's first child is the black stone, the second the white.
    static char Mark(ChessGrid grid)
    {
        Transform piece = grid.chessPiece.transform;
        return piece.GetChild(0).gameObject.activeInHierarchy ? 'X' : piece.GetChild(1).gameObject.activeInHierarchy ? 'O' : '.';
    }

    // The scenes as a Unity scene file would hold them; each object is named after the field it fills.
    static List<GameObject> BuildScene(int index)
    {
        var roots = new List<GameObject>();
        GameObject Make(string name, Transform parent = null)
        {
            var o = new GameObject(name);
            if (parent == null) roots.Add(o);
            else o.transform.SetParent(parent);
            return o;
        }
        T Add<T>(string name, Transform parent = null) where T : Component, new() => Make(name, parent).AddComponent<T>();

        if (index == 0)
        {
            var menu = Add<Menu>("Menu");
            menu.txt_debug = Add<Text>("txt_debug");
            menu.input_name = Add<InputField>("input_name");
            menu.btn_join = Add<Button>("btn_join");
            menu.btn_quit = Add<Button>("btn_quit");
        }
        else
        {
            var ui = Add<GameUI>("GameUI");
            Add<EventSystem>("EventSystem");
            // The screen is 1280 by 720 and the cube takes about 140 pixels at its centre. The
            // rotate arrows lie on the cube's edges, left, bottom, right and top; the other four
            // buttons stand in a row at the bottom.
            ui.btn_rotate = Enumerable.Range(0, 4).Select(i => Add<EventTrigger>("btn_rotate" + i)).ToArray();
            var arrows = new[] { new Vector2(-55, 0), new Vector2(0, -55), new Vector2(55, 0), new Vector2(0, 55) };
            for (int i = 0; i < 4; i++)
                ui.btn_rotate[i].screenRect = new Rect(630 + arrows[i].x, 350 + arrows[i].y, 20, 20);
            ui.btn_giveUp = Add<Button>("btn_giveUp");
            ui.btn_lose = Add<Button>("btn_lose");
            ui.btn_calculate = Add<Button>("btn_calculate");
            ui.btn_gameOver = Add<Button>("btn_gameOver");
            var row = new[] { ui.btn_giveUp, ui.btn_lose, ui.btn_calculate, ui.btn_gameOver };
            for (int i = 0; i < 4; i++)
                row[i].screenRect = new Rect(240 + i * 200, 40, 160, 60);
            ui.txt_myChess = Add<Text>("txt_myChess");
            ui.txt_name = Add<Text>("txt_name");
            ui.txt_current = Add<Text>("txt_current");
            ui.txt_blackCounter = Add<Text>("txt_blackCounter");
            ui.txt_whiteCounter = Add<Text>("txt_whiteCounter");
            ui.txt_blackCounter.text = ui.txt_whiteCounter.text = "0";
            ui.txt_timeCost = Add<Text>("txt_timeCost");
            ui.panel_win = Make("panel_win");
            Add<Text>("txt_win", ui.panel_win.transform);
            Add<Button>("btn_win", ui.panel_win.transform);
            ui.txt_panel_over_score = Add<Text>("txt_panel_over_score", ui.panel_win.transform);
            ui.panel_win.SetActive(false);
            ui.panel_score = Make("panel_score");
            ui.txt_blackScore = Add<Text>("txt_blackScore", ui.panel_score.transform);
            ui.txt_whiteScore = Add<Text>("txt_whiteScore", ui.panel_score.transform);
            ui.btn_closeScore = Add<Button>("btn_closeScore", ui.panel_score.transform);
            ui.panel_score.SetActive(false);

            var gameManager = Make("GameManager");
            gameManager.AddComponent<PhotonView>().ViewID = 1;
            gameManager.AddComponent<GameManager>();

            var model = Make("ModelMgr");
            model.tag = "Face";
            model.AddComponent<PhotonView>().ViewID = 2;
            model.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
            var corners = Enumerable.Range(0, 8).Select(i => Make("corner" + i, model.transform).transform).ToArray();
            for (int i = 0; i < 8; i++)
                corners[i].localPosition = new Vector3((i & 1) * 2 - 1, (i >> 1 & 1) * 2 - 1, (i >> 2) * 2 - 1);
            var modelMgr = model.AddComponent<ModelMgr>();
            modelMgr.segment = 6;
            modelMgr.faces = FaceCorners.Select(c => new Face { verts = c.Select(i => corners[i]).ToArray() }).ToArray();
            modelMgr.chessPrefab = new GameObject("chess");
            modelMgr.chessPrefab.AddComponent<Piece>();
            new GameObject("black").transform.SetParent(modelMgr.chessPrefab.transform);
            new GameObject("white").transform.SetParent(modelMgr.chessPrefab.transform);

            var camera = Add<Camera>("Main Camera");
            camera.gameObject.tag = "MainCamera";
            camera.transform.localPosition = new Vector3(0, 0, -10);
        }
        Add<WaterMark>("WaterMark");
        return roots;
    }
}
