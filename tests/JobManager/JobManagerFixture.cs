/*
 * Starts an in-process web host on a free loopback port over a fresh temporary data folder. It
 * configures the process-wide JobManager to use that host for job storage, server communication
 * and sign-in, then signs the test user in. Every class in the "JobManager" collection shares one
 * instance, so the configuration, the session and any jobs created carry over between those tests.
 * CreateJob builds a job locally and SyncAndWait blocks until the manager reports that
 * synchronisation ended. ServerJobs and DownloadAgain read back what the server holds, and Dispose
 * releases the JobManager before stopping the host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.TFSCommunication;
using Ralsanex.TestFlow.Utility.Network;
using Xunit;

namespace TestFlowMobile.Tests.JobManager
{
    /// <summary>
    /// The stand-in servers on a free port over a fresh data folder, the job manager configured the
    /// way 003's JobManagerConfigurator does it, and user tech1@northfield.example signed in.
    /// </summary>
    public sealed class JobManagerFixture : IDisposable
    {
        /// <summary>
        /// A new GUID in the folder name keeps each fixture instance apart from the files of any
        /// earlier run.
        /// </summary>
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "jobmanager-" + Guid.NewGuid());
        public readonly string Url;
        public readonly WebApplication Servers;

        public JobManagerFixture()
        {
            // The port is picked before the host binds, so one Url can be given to the host and to
            // every JobManager option below.
            Url = "http://127.0.0.1:" + FreePort();
            // The app-data folder is set only when the environment has none, so a value supplied
            // from outside wins; the variable is process-wide and stays set after the fixture
            // ends.
            if (Environment.GetEnvironmentVariable("TESTFLOW_APP_DATA") == null)
                Environment.SetEnvironmentVariable("TESTFLOW_APP_DATA", Path.Combine(DataFolder, "device"));
            // Host files go under a "servers" subfolder, apart from the "device" folder chosen
            // above.
            Servers = global::Servers.StubServers.Create(Url, Path.Combine(DataFolder, "servers"));
            // The constructor cannot await, so it blocks here; the host must be listening before
            // SignIn below contacts it.
            Servers.StartAsync().GetAwaiter().GetResult();

            // Local persistence keeps history, while streaming and TFS communication both point at
            // the same Url and the IAM endpoints sit under "/iam"; Configure has to run before
            // Options, SynchronizationService and SignIn use it.
            var configuration = Configuration.ClientInformation("tfm", new ClientInformation()).LifestylePerJob()
                .AddLocalPersistency(new LocalPersistencyOptions { Path = Constants.JobsFolder, IsHistoryRequire = true })
                .AddStreamPersistency(new StreamPersistencyOptions { ServerAddress = Url })
                .AddTFSConfiguration(new TFSCommunicationOptions { ServerList = new Dictionary<ServerNames, string> { { ServerNames.TFSServer, Url } } })
                .AddAuthenticationCapability(new UserAuthenticationOptions { IAMServerAddress = Url + "/iam", TestFlowServerAddress = Url });
            Ralsanex.TestFlow.JobManager.Client.JobManager.Configure(configuration);
            // The TFS options are kept so that ServerJobs, and the rule tests that reconfigure the
            // manager, reuse the same server list.
            Options = configuration.TFSCommunicationOptions;
            SynchronizationService.Instance.Initialize(Url);
            SignIn();
        }

        public TFSCommunicationOptions Options { get; }

        public static IUserAuthentication Authentication => Ralsanex.TestFlow.JobManager.Client.JobManager.GetAuthentication();

        /// <summary>
        /// This is public so that a test that ends the session can sign in again. Single() throws
        /// unless the credentials list exactly one account.
        /// </summary>
        public void SignIn()
        {
            var account = Authentication.GetAccounts("tech1@northfield.example", "tech1pass").Single();
            Assert.True(Authentication.LogIn(account, "tech1@northfield.example", "tech1pass", "tfm", true));
        }

        /// <summary>The jobs the server lists for the signed-in user, as 020's SynchronizationResolver asks for them.</summary>
        public List<JobSummary> ServerJobs()
        {
            // Both unassigned-operator flags are set so jobs without an operator are listed too.
            // The filter reads the signed-in user's id, so this throws a NullReferenceException
            // when CurrentLoginUser is null.
            var filter = new JobListFilterOptions { ShowUnassignedOperatorA = true, ShowUnassignedOperatorB = true, CurrentUserId = Authentication.CurrentLoginUser.UserId };
            // The operation is disposed after the call, and the current session token goes with
            // the request; Data.Result.List is read straight from the response.
            using (var operation = new ServerJobSummaryDownloadOperation(Options, CancellationToken.None))
                return operation.DownloadJobSummaryList("All", filter, Authentication.ServerSessionToken).Data.Result.List;
        }

        /// <summary>
        /// A job made on the device the way 019's JobCreationService and TestCreationService make it:
        /// two fibres of one OLX category, the signed-in user as technician.
        /// </summary>
        public IJobManager CreateJob(string name)
        {
            // The job is named by the caller and gets two general properties. The signed-in user
            // becomes its technician, and it gets one test category plus one test per generated
            // identifier.
            var factory = Ralsanex.TestFlow.JobManager.Client.JobManager.Factory;
            var job = factory.CreateNewJob(name, new List<IGeneralProperty>
            {
                factory.CreateGeneralProperty("Company", "Northfield", true, GeneralPropertyCategory.BasicInfo),
                factory.CreateGeneralProperty("Operator A", string.Empty, true, GeneralPropertyCategory.BasicInfo)
            });
            var manager = Ralsanex.TestFlow.JobManager.Client.JobManager.For(job);
            manager.JobOperations.AssignOperator(Authentication.CurrentLoginUser, Operator.Technician);
            var category = factory.CreateTestCategory("OLX", "OLX", string.Empty);
            manager.JobOperations.AddTestCategory(category);
            // The range F01..F02 yields two identifiers, F01 and F02. The value 1001 is the
            // generator's limit, the same value the rule tests pass, where a limit of 4 cuts six
            // results to four.
            var identifiers = Ralsanex.TestFlow.JobManager.Client.JobManager.IdentifierGenerator
                .For(new[] { new Range("Fiber", "F01", "F02", "") }, 1001).ToList();
            // Each test is linked to the category and to one identifier by their unique ids, so
            // the two lists passed below line up by index.
            var tests = identifiers.Select(i => factory.CreateNewTest(category.ObjectUniqueIdentifier, i.ObjectUniqueIdentifier)).ToList();
            manager.JobOperations.AddTestIdentifier(identifiers, tests);
            return manager;
        }

        /// <summary>Turns on the synchronisation of the manager (as 020's JobDownloadUploadService does) and waits for the event.</summary>
        public static void SyncAndWait(IJobManager manager, bool download)
        {
            // The wait ends on any one of three events: JobSyncedToServer, OnJobComplete, or
            // OnException, which also records the inner exception.
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                EventHandler<EventArgs<bool>> synced = (s, e) => done.Set();
                EventHandler<JobDownloadCompletedEventArgs> completed = (s, e) => done.Set();
                EventHandler<ExceptionEventArgs<Exception>> failed = (s, e) => { error = e.InnerException; done.Set(); };
                // The handlers are attached before SynchroActive is set, so an event raised as
                // soon as synchronisation starts is not missed.
                manager.JobSyncedToServer += synced;
                manager.OnJobComplete += completed;
                manager.OnException += failed;
                manager.SynchroActive = true;
                // The download flag has no effect on the synchronisation itself; it only picks the
                // failure message below.
                manager.SynchroLevel = SynchroLevel.DownUpMirror;
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)), download ? "no download" : "no upload");
                // The handlers come off before the error is checked, so later synchronisation
                // events of this manager no longer reach the disposed wait handle.
                manager.JobSyncedToServer -= synced;
                manager.OnJobComplete -= completed;
                manager.OnException -= failed;
                Assert.Null(error);
            }
        }

        /// <summary>Drops the device's copy and downloads the job again from the server.</summary>
        public static IJobManager DownloadAgain(Guid jobId)
        {
            // Only the device's copy is removed. The two asserts confirm nothing local remains, so
            // the synchronisation that follows has to bring the job down from the server.
            Ralsanex.TestFlow.JobManager.Client.JobManager.DeleteLocalJob(jobId, false);
            Assert.DoesNotContain(Ralsanex.TestFlow.JobManager.Client.JobManager.GetLocalJobList(), s => s.JobId == jobId);
            var manager = Ralsanex.TestFlow.JobManager.Client.JobManager.For(jobId);
            Assert.Null(manager.Job);
            SyncAndWait(manager, true);
            return manager;
        }

        public void Dispose()
        {
            // Release comes before the host stops; the data folder and the environment variable
            // are left in place.
            Ralsanex.TestFlow.JobManager.Client.JobManager.Release();
            Servers.StopAsync().GetAwaiter().GetResult();
        }

        /// <summary>A free port of this machine's loopback for stand-in servers.</summary>
        internal static int FreePort()
        {
            // Binding to port 0 lets the operating system choose an unused port, and the listener
            // is stopped at once so the host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// One named range of identifier values from From to To. Separator goes between this
        /// range's value and the next range's value, as "C1-F08" shows in the rule tests, and each
        /// instance gets a new UniqueObjectId.
        /// </summary>
        public class Range : IIdentifierGeneratorInput
        {
            public Range(string name, string from, string to, string separator)
            {
                Name = name;
                From = from;
                To = to;
                Separator = separator;
                UniqueObjectId = Guid.NewGuid();
            }

            public Guid UniqueObjectId { get; }
            public string Name { get; }
            public string From { get; }
            public string To { get; }
            public string Separator { get; }
        }
    }

    /// <summary>
    /// Every class marked [Collection("JobManager")] receives this same fixture instance, and xUnit
    /// runs tests of one collection one after another.
    /// </summary>
    [CollectionDefinition("JobManager")]
    public class JobManagerCollection : ICollectionFixture<JobManagerFixture>
    {
    }
}
