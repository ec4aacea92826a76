/*
 * Exercises the workflow calls of the portable client library against the shared test server. Each
 * test signs in seed users to get session tokens. It then drives items through claiming, holding,
 * manual routing, rule routing, and approving, rejecting and filing, checking each step by reading
 * back inboxes, item info, traces and folder or document status. xUnit gives every test in the
 * class the same ServerFixture, so server state persists between tests; each test works on its own
 * seeded item IDs. One workflow instance serves every call, and the helpers only add the fixture
 * URL.
 */
using Cabinet.Portable;
using Cabinet.Portable.Enumerations;
using Cabinet.Portable.Models;
using ItemStatus = Cabinet.Portable.Models.Enumerations.Status;
using Cabinet.Portable.Models.Workflow;
using Newtonsoft.Json;
using static Cabinet.Portable.Models.Workflow.Enumerations;
using Act = Cabinet.Portable.Models.Workflow.Enumerations.WorkflowActionType;
using Dest = Cabinet.Portable.Models.Workflow.Enumerations.WorkflowDestinationType;
using Step = Cabinet.Portable.Models.Workflow.Enumerations.WorkflowStepType;

namespace MobileApp.Tests;

/// <summary>Workflow through Cabinet.Portable.</summary>
public class PortableWorkflowTests(ServerFixture fixture) : IClassFixture<ServerFixture>
{
    /// <summary>
    /// CancellationToken.None, so no call in these tests is ever cancelled.
    /// </summary>
    readonly CancellationToken ct = CancellationToken.None;
    readonly clsWorkflow workflow = new();
    string Url => fixture.Url;

    /// <summary>
    /// The password is formed as the user name plus a fixed suffix, against the "RECORDS"
    /// connection; only the token is kept, and passing it to later calls makes them act as that
    /// user.
    /// </summary>
    async Task<string> SignInAsync(string user) => (await new clsSession().LoginAsync(Url, ct, user, user + "123", "RECORDS", "")).Token;

    Task<List<WorkflowModel>> InboxAsync(string token) => workflow.GetWorkFlowItemsAsync(Url, token, ct);

    /// <summary>
    /// The trace arrives as a JSON string and is deserialized here; the assertions below rely on
    /// index 0 being the most recent entry, as each route is followed by a check of trace[0].
    /// </summary>
    async Task<List<TraceModel>> TraceAsync(string token, int id) => JsonConvert.DeserializeObject<List<TraceModel>>(await workflow.GetTraceAsync(Url, token, ct, id));

    [Fact]
    public async Task GroupItem_IsListedToEachMember_UntilOneClaimsIt()
    {
        string alice = await SignInAsync("alice"), bob = await SignInAsync("bob");
        // Assert.Single both proves the group item is listed exactly once and returns it, so
        // IsGroup is read from that one entry.
        Assert.True(Assert.Single(await InboxAsync(alice), i => i.WorkFlowID == 1003).IsGroup);
        Assert.Contains(await InboxAsync(bob), i => i.WorkFlowID == 1003);
        Assert.DoesNotContain(await InboxAsync(alice), i => i.WorkFlowID == 1005); // a group alice is not in

        // Claiming a group item by first touch makes it personal: the info shows IsGroup false,
        // the claimer as current user and status InProcess, and the item leaves the other member's
        // inbox.
        await workflow.SetFirstTouchAsync(Url, alice, ct, 1003);
        var info = await workflow.GetWorkFlowItemInfoAsync(Url, alice, ct, 1003);
        Assert.Equal((false, "alice", Status.InProcess), (info.IsGroup, info.CurrentUserName, info.Status));
        Assert.DoesNotContain(await InboxAsync(bob), i => i.WorkFlowID == 1003);
        // A second member's claim is refused with an exception whose type is not pinned down,
        // hence ThrowsAnyAsync.
        await Assert.ThrowsAnyAsync<Exception>(() => workflow.SetFirstTouchAsync(Url, bob, ct, 1003));
    }

    [Fact]
    public async Task HoldAndRelease_ChangeTheStatus_OnlyForTheHolder()
    {
        string alice = await SignInAsync("alice"), bob = await SignInAsync("bob");
        // Returns true only when the hold state actually changes; holding an item already on hold
        // returns false, while a user who is not the holder gets an exception rather than false.
        Assert.True(await workflow.SetHoldStatusAsync(Url, alice, ct, 1002, true));
        Assert.Equal(Status.OnHold, Assert.Single(await InboxAsync(alice), i => i.WorkFlowID == 1002).Status);
        Assert.False(await workflow.SetHoldStatusAsync(Url, alice, ct, 1002, true));
        await Assert.ThrowsAnyAsync<Exception>(() => workflow.SetHoldStatusAsync(Url, bob, ct, 1002, false));

        // Release is checked through the item info rather than the inbox, and the status goes back
        // to InProcess.
        Assert.True(await workflow.SetHoldStatusAsync(Url, alice, ct, 1002, false));
        Assert.Equal(Status.InProcess, (await workflow.GetWorkFlowItemInfoAsync(Url, alice, ct, 1002)).Status);
    }

    [Fact]
    public async Task ManualRoute_ReachesTheUsersOrGroupsInbox_AndMarksTheItem()
    {
        string alice = await SignInAsync("alice"), carol = await SignInAsync("carol"), bob = await SignInAsync("bob");
        var sendTo = await workflow.GetSendToListAsync(Url, alice, ct);
        // The send-to list mixes users and groups, so each entry is matched on both name and Dest
        // type; a duplicate name of the same type would fail Assert.Single.
        var carolEntry = Assert.Single(sendTo, s => s.UserGroupName == "carol" && s.Type == Dest.User);
        var accounts = Assert.Single(sendTo, s => s.UserGroupName == "Accounts" && s.Type == Dest.Group);

        // Arguments: cabinet 1, folder 2, item kind, destination ID, group flag (false for a user,
        // true for a group below), remark, and a last flag; true here leaves the folder Private,
        // and false below leaves the document Public.
        await workflow.RouteViaUserOrGroupAsync(Url, alice, ct, 1, 2, "folder", carolEntry.ID, false, "Please update the contact.", true);
        // The server assigns the workflow ID, so the item is found by its type and folder ID and
        // then tracked by that ID.
        var item = Assert.Single(await InboxAsync(carol), i => i.Type == WorkFlowType.Folder && i.FolderID == 2);
        Assert.Equal("Baxter & Sons", item.Title);
        Assert.DoesNotContain(await InboxAsync(bob), i => i.WorkFlowID == item.WorkFlowID);
        // The folder model carries its status as an int, so the enum is cast for the comparison.
        Assert.Equal((int)ItemStatus.Private, (await new clsFolder().GetFolderAsync(Url, alice, ct, 1, 2)).StatusID);
        Assert.Equal("Please update the contact.", (await TraceAsync(carol, item.WorkFlowID))[0].Remarks);

        await workflow.RouteViaUserOrGroupAsync(Url, alice, ct, 1, 1, "document", accounts.ID, true, "", false);
        // A group route lists the document in every member's inbox with IsGroup set, as the next
        // two checks show for two members.
        var doc = Assert.Single(await InboxAsync(bob), i => i.Type == WorkFlowType.Document && i.DocumentID == 1);
        Assert.True(doc.IsGroup);
        Assert.Contains(await InboxAsync(carol), i => i.WorkFlowID == doc.WorkFlowID);
        Assert.Equal((int)ItemStatus.Public, (await new clsDocument().GetDocumentAsync(Url, alice, ct, 1, 1)).StatusID);
    }

    [Fact]
    public async Task RuleRoute_FollowsATypedValue_AndAChoice()
    {
        string alice = await SignInAsync("alice"), carol = await SignInAsync("carol");
        // New route, rule "Amount check": the typed value decides the next rule.
        Assert.Equal(Step.UserInput, (await workflow.PreProcessRouteRuleAsync(Url, alice, ct, 6)).StepType);
        // Returns the next rule for the typed value: "25000" gives rule 3 and "50" gives 0.
        Assert.Equal(3, await workflow.EvaluateValueForRuleOnStartAsync(Url, alice, ct, 6, 1, 1, 3, "25000"));
        Assert.Equal(0, await workflow.EvaluateValueForRuleOnStartAsync(Url, alice, ct, 6, 1, 1, 3, "50"));
        // Rule 3 is a Direct step, so its ChoiceList holds the fixed destination; its first
        // entry's type and ID (as a string) are passed straight to RouteViaRuleAsync.
        var step = await workflow.PreProcessRouteRuleAsync(Url, alice, ct, 3);
        Assert.Equal(Step.Direct, step.StepType);
        var managers = step.ChoiceList[0];
        await workflow.RouteViaRuleAsync(Url, alice, ct, 1, 3, "document", 3, managers.DestinationType, managers.SendToID.ToString(), "Over the limit", false);
        var managed = Assert.Single(await InboxAsync(alice), i => i.DocumentID == 3);
        // The destination of rule 3 is a group that includes the routing user, so the document
        // comes back to that user's inbox as a group item tagged with rule 3.
        Assert.Equal((true, 3), (managed.IsGroup, managed.RuleID));

        // Rule "Review by choice": only an offered choice is taken.
        step = await workflow.PreProcessRouteRuleAsync(Url, alice, ct, 2);
        Assert.Equal(Step.UserChoiceFromPickList, step.StepType);
        Assert.Contains(step.ChoiceList, c => c.DestinationType == Dest.User && c.SendToID == 3);
        // Only a destination the pick list offers is accepted: user 1 is refused, while user 3,
        // which the list contains, is routed and arrives tagged with rule 2.
        await Assert.ThrowsAnyAsync<Exception>(() => workflow.RouteViaRuleAsync(Url, alice, ct, 1, 6, "folder", 2, Dest.User, "1", "", false));
        await workflow.RouteViaRuleAsync(Url, alice, ct, 1, 6, "folder", 2, Dest.User, "3", "", false);
        Assert.Equal(2, Assert.Single(await InboxAsync(carol), i => i.Type == WorkFlowType.Folder && i.FolderID == 6).RuleID);

        // An item on its way: the typed value hops to another rule, whose step routes it on.
        Assert.Equal(Step.StaticValue, (await workflow.PreProcessRouteRuleAsync(Url, alice, ct, 1001, Act.ApproveStep)).StepType);
        // Evaluating on the move only reports the target rule; SetNewRuleIDForCurrentItemAsync
        // must be called before PreProcessRouteRuleAsync reports the new rule's StaticUser step.
        Assert.Equal(3, await workflow.EvaluateValueForRuleOnMoveAsync(Url, alice, ct, 1001, "2500"));
        await workflow.SetNewRuleIDForCurrentItemAsync(Url, alice, ct, 1001, 3);
        var move = await workflow.PreProcessRouteRuleAsync(Url, alice, ct, 1001, Act.ApproveStep);
        Assert.Equal(Step.StaticUser, move.StepType);
        var to = move.ChoiceList[0];
        // Sends the item to that step's first choice with the ApproveStep action and an Approved
        // trace; the item info afterwards shows a group destination whose ToID equals the chosen
        // SendToID.
        Assert.True(await workflow.ProcessRouteRuleAsync(Url, alice, ct, 1001, to.SendToID.ToString(), to.DestinationType, Act.ApproveStep, TraceAction.Approved));
        var moved = await workflow.GetWorkFlowItemInfoAsync(Url, alice, ct, 1001);
        Assert.Equal((true, to.SendToID), (moved.IsGroup, moved.ToID));
    }

    [Fact]
    public async Task ApproveRejectFile_MoveTheItem_AndWriteTheTraceWithRemarks()
    {
        string alice = await SignInAsync("alice"), bob = await SignInAsync("bob"), carol = await SignInAsync("carol");
        // The routing user becomes the originator, and the reject below returns the item to that
        // user's inbox; destination 1 is the first approver.
        await workflow.RouteViaUserOrGroupAsync(Url, bob, ct, 1, 7, "folder", 1, false, "Start", false);
        int id = Assert.Single(await InboxAsync(alice), i => i.FolderID == 7 && i.CabinetID == 1).WorkFlowID;

        // Approve to carol (manual).
        await workflow.SetRemarksAsync(Url, alice, ct, id, "Looks fine");
        Assert.True(await workflow.ProcessRouteManualAsync(Url, alice, ct, id, 3, Dest.User, Act.Approve, TraceAction.Approved));
        Assert.DoesNotContain(await InboxAsync(alice), i => i.WorkFlowID == id);
        Assert.Contains(await InboxAsync(carol), i => i.WorkFlowID == id);
        var trace = await TraceAsync(carol, id);
        Assert.Equal(("Approved", "Looks fine", "carol"), (trace[0].ActionName, trace[0].Remarks, trace[0].DestinationName));

        // Reject back to the originator (the app's "Originator" entry is ID 0).
        await workflow.SetRemarksAsync(Url, carol, ct, id, "Wrong region");
        // Destination ID 0 with Dest.User means the originator; the item arrives there with status
        // Rejected.
        Assert.True(await workflow.ProcessRouteManualAsync(Url, carol, ct, id, 0, Dest.User, Act.Reject, TraceAction.Rejected));
        var rejected = Assert.Single(await InboxAsync(bob), i => i.WorkFlowID == id);
        Assert.Equal(Status.Rejected, rejected.Status);
        trace = await TraceAsync(bob, id);
        Assert.Equal(("Rejected", "Wrong region"), (trace[0].ActionName, trace[0].Remarks));

        // Approve and file: out of every inbox, the folder no longer on a route.
        await workflow.SetRemarksAsync(Url, bob, ct, id, "Filed after fix");
        // ApproveAndFile with ID 0 and Dest.Folder removes the item from every inbox; by then the
        // trace has four entries, one for the starting route and one for each of the three process
        // calls, and the folder's StatusID is back to 0.
        Assert.True(await workflow.ProcessRouteManualAsync(Url, bob, ct, id, 0, Dest.Folder, Act.ApproveAndFile, TraceAction.FileAndForward));
        Assert.DoesNotContain(await InboxAsync(bob), i => i.WorkFlowID == id);
        Assert.DoesNotContain(await InboxAsync(alice), i => i.WorkFlowID == id);
        trace = await TraceAsync(bob, id);
        Assert.Equal("Filed after fix", trace[0].Remarks);
        Assert.Equal(4, trace.Count);
        Assert.Equal(0, (await new clsFolder().GetFolderAsync(Url, bob, ct, 1, 7)).StatusID);
    }
}
