/*
 * Drives the add-in's three external-event handlers through Session.Idle, which stands for Revit
 * reaching idle time. The handlers are static Instances shared by every test, and each test here
 * ends with an Idle that runs whatever it raised.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RevitStandIn;
using Xunit;

namespace ElteNo.Tests;

public class EventHandlerTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own session.
    /// </summary>
    readonly Session session = new();

    [Fact]
    public void ActionEventHandlerRunsCombinedActionsOnceInOrderAndIsClearAfterOneThrows()
    {
        var calls = new List<string>();
        ActionEventHandler.Instance.Raise(_ => calls.Add("first"));
        ActionEventHandler.Instance.Raise(_ => calls.Add("second"));
        // Both actions raised before this idle run in it, in raise order; the second Idle finds
        // nothing left to run.
        session.Idle();
        session.Idle();
        Assert.Equal(["first", "second"], calls);

        ActionEventHandler.Instance.Raise(_ => throw new InvalidOperationException());
        // The throwing action is dropped together with its exception, so the next raise runs only
        // its own action.
        session.Idle();
        ActionEventHandler.Instance.Raise(_ => calls.Add("third"));
        session.Idle();
        Assert.Equal(["first", "second", "third"], calls);
    }

    [Fact]
    public async Task ActionEventHandlerAsyncCompletesOrFaultsWithTheThrownException()
    {
        var done = ActionEventHandlerAsync<int>.Instance.RaiseAsync(_ => 42);
        // The task stays incomplete until an idle runs the handler.
        Assert.False(done.IsCompleted);
        session.Idle();
        await done;

        var failed = ActionEventHandlerAsync<int>.Instance.RaiseAsync(_ => throw new InvalidOperationException("broken"));
        session.Idle();
        Assert.Equal("broken", (await Assert.ThrowsAsync<InvalidOperationException>(() => failed)).Message);
    }

    [Fact]
    public void IdlingEventHandlerRunsAtTheNextIdleUnlessCancelled()
    {
        var runs = 0;
        IdlingEventHandler.Instance.Raise(_ => runs++);
        IdlingEventHandler.Instance.Cancel();
        session.Idle();
        Assert.Equal(0, runs);

        IdlingEventHandler.Instance.Raise(_ => runs++);
        session.Idle();
        // One raise runs at one idle only, so the second Idle adds nothing.
        session.Idle();
        Assert.Equal(1, runs);

        // Cancelled by another handler after Execute has subscribed, before the idle event fires.
        IdlingEventHandler.Instance.Raise(_ => runs++);
        ActionEventHandler.Instance.Raise(_ => IdlingEventHandler.Instance.Cancel());
        session.Idle();
        // The count is unchanged: the cancelled action never ran.
        Assert.Equal(1, runs);
    }
}
