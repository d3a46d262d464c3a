/*
 * Exercises the job manager's rules against the shared fixture: how identifier ranges expand and
 * which inputs are refused, how JobSyncState compares stored and server offsets, refused and
 * dropped sign-ins, a change made directly on the server, and a deletion made while the server
 * address cannot be reached. The tests share the signed-in, process-wide JobManager, so a test
 * that changes its configuration or session restores it in a finally block. Get and Put call the
 * server's job endpoint directly over HTTP with the current session token, as another device
 * would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Xunit;
using Manager = Ralsanex.TestFlow.JobManager.Client.JobManager;

namespace TestFlowMobile.Tests.JobManager
{
    /// <summary>
    /// The rules the jobs rest on: identifier ranges, job offsets, sign-in failures, updates taken
    /// from the server, deletions while the server cannot be reached.
    /// </summary>
    [Collection("JobManager")]
    public class JobManagerRuleTests
    {
        private readonly JobManagerFixture fixture;

        public JobManagerRuleTests(JobManagerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Shortens range construction in the tests; the separator defaults to an empty string.
        /// </summary>
        private static JobManagerFixture.Range Range(string name, string from, string to, string separator = "")
        {
            return new JobManagerFixture.Range(name, from, to, separator);
        }

        [Fact]
        public void IdentifierRangesCombineInOrderUpToTheLimit()
        {
            var generator = Manager.IdentifierGenerator;
            // Two cable values times three fibre values give six identifiers, with the first range
            // varying slowest: C1 with F08..F10, then C2 with the same. F08..F10 keeps its leading
            // zero and its width.
            var ranges = new[] { Range("Cable", "C1", "C2", "-"), Range("Fiber", "F08", "F10") };

            Assert.Equal(new[] { "C1-F08", "C1-F09", "C1-F10", "C2-F08", "C2-F09", "C2-F10" }, generator.ForPreview(ranges, 1001));
            // The second argument caps the count, so a limit of 4 returns the first four of the
            // six.
            Assert.Equal(4, generator.ForPreview(ranges, 4).Count());
            // For returns identifier objects rather than strings. The last one carries the joined
            // text and one custom identifier per range, named after that range.
            var identifier = generator.For(ranges, 1001).Last();
            Assert.Equal("C2-F10", identifier.AggregatedIdentifier);
            Assert.Equal(new[] { "Cable=C2", "Fiber=F10" }, identifier.CustomIdentifiers.Select(c => c.DisplayName + "=" + c.Value));
        }

        [Fact]
        public void IdentifierRangesThatCannotBeCountedAreRefused()
        {
            var generator = Manager.IdentifierGenerator;
            // ToList forces enumeration so the exception is raised inside Assert.Throws. The four
            // refused inputs are a prefix that changes (A01 to B02), a range running backwards
            // (F09 to F01), ends of different length (F1 and F012), and a ten-digit numeric part.
            Assert.Throws<InvalidInputFormatException>(() => generator.ForPreview(new[] { Range("Fiber", "A01", "B02") }, 1001).ToList());
            Assert.Throws<InvalidInputFormatException>(() => generator.ForPreview(new[] { Range("Fiber", "F09", "F01") }, 1001).ToList());
            Assert.Throws<InvalidInputLengthException>(() => generator.ForPreview(new[] { Range("Fiber", "F1", "F012") }, 1001).ToList());
            Assert.Throws<InvalidInputNumberLengthException>(() => generator.ForPreview(new[] { Range("Fiber", "0000000001", "0000000002") }, 1001).ToList());
        }

        [Fact]
        public void JobOffsetsTellWhenTheServerIsAhead()
        {
            var folder = Path.Combine(fixture.DataFolder, "offsets", Guid.NewGuid().ToString());
            // With no offset files in the folder, the local job offset reads -1, and server
            // offsets of even 0 and 0 count as updates for both the job and its tests.
            var fresh = new JobSyncState(folder, Guid.NewGuid());
            fresh.SetServerOffsets(0, 0);
            Assert.Equal(-1, fresh.LocalJobOffset);
            Assert.True(fresh.JobUpdatesAvailable && fresh.TestUpdatesAvailable);

            Directory.CreateDirectory(folder);
            // Offset files hold JSON with an offsetId; here the stored job offset is 5 and the
            // stored test offset is 7.
            File.WriteAllText(Path.Combine(folder, "JobOffSet.txt"), "{\"offsetId\": 5}");
            File.WriteAllText(Path.Combine(folder, "TestOffSet.txt"), "{\"offsetId\": 7}");
            var stored = new JobSyncState(folder, Guid.NewGuid());
            // With server offsets 5 and 8, the job matches (5 = 5) so there is no job update,
            // while the tests are ahead (8 > 7) so there is a test update.
            stored.SetServerOffsets(5, 8);
            Assert.False(stored.JobUpdatesAvailable);
            Assert.True(stored.TestUpdatesAvailable);
            Assert.False(stored.Stalled);
            // Server offsets 4 and 7 put the server behind the stored job offset of 5, which
            // JobSyncState reports as Stalled.
            stored.SetServerOffsets(4, 7);
            Assert.True(stored.Stalled);
        }

        [Fact]
        public void SignInToAnAccountNotTheUsersIsRefused()
        {
            var authentication = JobManagerFixture.Authentication;
            // This account does not belong to the user. LogIn returns false with the reason text,
            // and the session opened by the fixture stays signed in.
            var otherAccount = new Tenant { AccountName = "lakeside", AccountDisplayName = "Lakeside Fibre" };
            Assert.False(authentication.LogIn(otherAccount, "tech1@northfield.example", "tech1pass", "tfm", true));
            Assert.Equal("Account not exists", authentication.LoginFailedReason);
            // Listing another user's accounts returns two of them and does not change who is
            // signed in.
            Assert.Equal(2, authentication.GetAccounts("tech2@northfield.example", "tech2pass").Count());
            Assert.True(authentication.IsLoggedIn());
        }

        [Fact]
        public void SessionTheServerDroppedAsksForANewLogin()
        {
            var authentication = JobManagerFixture.Authentication;
            IUser asked = null;
            EventHandler<EventArgs<IUser>> handler = (s, e) => asked = e.Data;
            authentication.UserReLoginRequire += handler;
            try
            {
                using (var client = new HttpClient())
                using (var request = new HttpRequestMessage(HttpMethod.Post, fixture.Url + "/iam/v1/logout"))
                {
                    // The logout goes straight to the IAM endpoint with the client's own token, so
                    // the client learns of it only from the server.
                    request.Headers.Add("TFS_AUTH_TOKEN", authentication.ServerSessionToken);
                    Assert.True(client.SendAsync(request).Result.IsSuccessStatusCode);
                }
                // Once IsLoggedIn reports false, the re-login event has carried the former user
                // and CurrentLoginUser is null.
                Assert.False(authentication.IsLoggedIn());
                Assert.Equal("tech1@northfield.example", asked?.UserId);
                Assert.Null(authentication.CurrentLoginUser);
            }
            finally
            {
                authentication.UserReLoginRequire -= handler;
                // Signing in again in finally leaves a session for the later tests in the
                // collection.
                fixture.SignIn();
            }
        }

        [Fact]
        public void ChangeMadeOnTheServerIsTakenIn()
        {
            var manager = fixture.CreateJob("Link 10");
            var jobId = manager.Job.ObjectUniqueIdentifier;
            JobManagerFixture.SyncAndWait(manager, false);
            // After the first upload, the server lists the job with its job offset and test offset
            // both at 1.
            var listed = fixture.ServerJobs().Single(j => j.jobId == jobId.ToString());
            Assert.Equal(new[] { listed.jobOffset, listed.testOffset }, new[] { 1L, 1L });

            // Another device renames the job on the server.
            var stored = Get(jobId);
            // The stored job document is edited as another device would edit it: only the "Job"
            // property value changes, and the summary is sent back unchanged.
            var document = (JObject)stored["job"];
            document["generalProperties"].First(p => (string)p["displayName"] == "Job")["value"] = "Link 10b";
            Put(jobId, (JObject)stored["summary"], document);
            listed = fixture.ServerJobs().Single(j => j.jobId == jobId.ToString());
            // The PUT raises the job offset to 2 and leaves the test offset at 1.
            Assert.Equal(new[] { 2L, 1L }, new[] { listed.jobOffset, listed.testOffset });

            // GetJobSyncState returns an interface; the cast gives access to SetServerOffsets.
            var state = (JobSyncState)Manager.GetJobSyncState(jobId);
            using (var updated = new System.Threading.ManualResetEventSlim())
            {
                // Only an update whose changed entity is the job itself releases the wait.
                manager.JobUpdated += (s, e) => { if (e.ChangeEntity is IJob) updated.Set(); };
                // As 020's SynchronizationResolver does with the offsets of the server's job list.
                state.SetServerOffsets(listed.jobOffset, listed.testOffset);
                // Synchronisation is switched on after the server offsets are set, so it sees that
                // the server's job is newer and downloads it.
                manager.SynchroActive = true;
                Assert.True(updated.Wait(TimeSpan.FromSeconds(30)));
            }
            Assert.Equal("Link 10b", manager.Job.GeneralProperties.Single(p => p.DisplayName == "Job").Value);
            // The stored job offset now matches the server's value of 2.
            Assert.Equal(2, state.LocalJobOffset);
            Manager.Release(jobId);
        }

        [Fact]
        public void JobDeletedWhileServerIsUnreachableStaysListedAsDeleted()
        {
            var manager = fixture.CreateJob("Link 11");
            var jobId = manager.Job.ObjectUniqueIdentifier;
            // The job is uploaded first so the server holds a copy to delete later.
            JobManagerFixture.SyncAndWait(manager, false);

            // Streaming now points at loopback port 1 instead of the fixture's Url, and the TFS
            // configuration is left out, so the deletion cannot reach the server.
            Manager.Configure(Configuration.ClientInformation("tfm", new ClientInformation())
                .AddLocalPersistency(new LocalPersistencyOptions { Path = Constants.JobsFolder, IsHistoryRequire = true })
                .AddStreamPersistency(new StreamPersistencyOptions { ServerAddress = "http://127.0.0.1:1" })
                .AddAuthenticationCapability(new UserAuthenticationOptions { IAMServerAddress = fixture.Url + "/iam" }));
            try
            {
                // DeleteJob still returns true while the server cannot be reached.
                Assert.True(Manager.DeleteJob(jobId));
            }
            finally
            {
                // The fixture's addresses and TFS options are restored in finally, so a failing
                // delete does not leave later tests pointed at port 1.
                Manager.Configure(Configuration.ClientInformation("tfm", new ClientInformation())
                    .AddLocalPersistency(new LocalPersistencyOptions { Path = Constants.JobsFolder, IsHistoryRequire = true })
                    .AddStreamPersistency(new StreamPersistencyOptions { ServerAddress = fixture.Url })
                    .AddTFSConfiguration(fixture.Options)
                    .AddAuthenticationCapability(new UserAuthenticationOptions { IAMServerAddress = fixture.Url + "/iam" }));
            }
            // The job stays in the local list marked IsDeleted, and the server still lists it.
            Assert.True(Manager.GetLocalJobList().Single(s => s.JobId == jobId).IsDeleted);
            Assert.Contains(fixture.ServerJobs(), j => j.jobId == jobId.ToString());

            // The next synchronisation (020's DeleteRemote) deletes it on the server as well.
            Assert.True(Manager.DeleteJob(jobId));
            // With the server reachable again, the second DeleteJob removes the job from both the
            // server list and the local list.
            Assert.DoesNotContain(fixture.ServerJobs(), j => j.jobId == jobId.ToString());
            Assert.DoesNotContain(Manager.GetLocalJobList(), s => s.JobId == jobId);
        }

        /// <summary>
        /// Returns the response's data.result object, which holds the "summary" and "job" parts
        /// that Put sends back; .Result blocks on each async call.
        /// </summary>
        private JObject Get(Guid jobId)
        {
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Get, $"{fixture.Url}/jobmanager/v1/jobs/{jobId}"))
            {
                request.Headers.Add("TFS_AUTH_TOKEN", JobManagerFixture.Authentication.ServerSessionToken);
                return (JObject)JObject.Parse(client.SendAsync(request).Result.Content.ReadAsStringAsync().Result)["data"]["result"];
            }
        }

        /// <summary>
        /// Sends the summary and the job back as one JSON body; a non-success status fails the
        /// test.
        /// </summary>
        private void Put(Guid jobId, JObject summary, JObject job)
        {
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Put, $"{fixture.Url}/jobmanager/v1/jobs/{jobId}"))
            {
                request.Headers.Add("TFS_AUTH_TOKEN", JobManagerFixture.Authentication.ServerSessionToken);
                request.Content = new StringContent(new JObject { ["summary"] = summary, ["job"] = job }.ToString(), Encoding.UTF8, "application/json");
                Assert.True(client.SendAsync(request).Result.IsSuccessStatusCode);
            }
        }
    }
}
