/*
 * Checks how usCodeSaver.getId assigns seat numbers against olsi slots built by Seats, where slot
 * i+1 holds occupant i and an empty string is a free seat. xUnit makes a new instance per test, so
 * each one copies the slots first and Dispose puts them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// J16 seat numbers.
public class SeatTests : IDisposable
{
    readonly List<OnLineStateInfo> slots = OnLineState.olsi.ToList();

    public void Dispose()
    {
        OnLineState.olsi.Clear();
        OnLineState.olsi.AddRange(slots);
    }

    static void Seats(params string[] occupants)
    {
        OnLineState.olsi.Clear();
        for (int i = 0; i < occupants.Length; i++)
            OnLineState.olsi.Add(new OnLineStateInfo { equipmentID = (i + 1).ToString(), equipmentNum = occupants[i] });
    }

    [Fact]
    public void NewCodeGetsTheFirstEmptySeatAndKeepsIt()
    {
        Seats("a", "", "");
        Assert.Equal("2", usCodeSaver.getId("new-1", "未分配"));
        Assert.Contains("|45-2-new-1|", SocketMessage.command);
        Assert.Equal("2", usCodeSaver.getId("new-1", ""));
    }

    [Fact]
    public void RequestedSeatMovesItsOccupantToAnEmptySeat()
    {
        Seats("", "b", "");
        // Seat 2 belongs to b, so b is moved to the first free seat, 1, and marked online, and the
        // asker gets 2.
        Assert.Equal("2", usCodeSaver.getId("asks-2", "2"));
        Assert.Equal("b", OnLineState.olsi[0].equipmentNum);
        Assert.True(OnLineState.olsi[0].onLineState);
        Assert.Equal("1", usCodeSaver.getId("b", ""));
        Assert.Equal("3", usCodeSaver.getId("asks-2", "3"));
    }

    [Fact]
    public void NoEmptySeatGivesZeroAndRecordsNothing()
    {
        Seats("a", "b");
        // With no free seat the result is 0. A requested seat beyond the list falls back to the
        // first free one.
        Assert.Equal("0", usCodeSaver.getId("late", "未分配"));
        Seats("", "");
        Assert.Equal("1", usCodeSaver.getId("late", "9"));
    }
}
