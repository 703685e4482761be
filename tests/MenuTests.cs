/*
 * Checks the menu: connecting to the server on start, and joining a room, after which both players
 * enter scene 1 and each sees the other's name.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void ConnectsOnStart()
    {
        var session = new Session(null, Engine.FrameTime);
        // Started for only one frame, the first read still shows the connecting text.
        Assert.Equal("正在连接服务器", session.Text("A", "txt_debug"));
        Assert.Equal("已连接", session.Text("A", "txt_debug"));
    }

    [Fact]
    public void JoinPairsTwoPlayersWithTypedAndBlankNames()
    {
        var session = new Session();
        session.Do("A type input_name Alice", "A press btn_join");
        Assert.Equal("已加入房间", session.Text("A", "txt_debug"));
        session.Do("B press btn_join");
        Assert.Equal("== A scene 1", session.Show("A")[0]);
        Assert.Equal("== B scene 1", session.Show("B")[0]);
        Assert.Matches(new Regex("^user[0-9]+$"), session.Text("A", "txt_name"));
        Assert.Equal("Alice", session.Text("B", "txt_name"));
    }
}
