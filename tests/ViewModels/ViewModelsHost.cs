using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Ninject;
using Ralsanex.Mvvm;
using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.TFSCommunication;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Helper;
using Ralsanex.TestFlowNG.ViewModels.Login;
using Ralsanex.TestFlowNG.ViewModels.Services;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNGMobile;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Services;
using TestFlowMobile.Tests.JobManager;
using Xunit;
using Manager = Ralsanex.TestFlow.JobManager.Client.JobManager;

namespace TestFlowMobile.Tests.ViewModels
{
    /// <summary>
    /// The view models joined the way 003's XamarinApplication and JobManagerConfigurator join them
    /// (Bindings.Bind over a Ninject container), against the stand-in servers of the JobManager
    /// fixture. The platform seams (dialogs, registry, dialer, map, files) answer and record.
    /// </summary>
    public sealed class ViewModelsHost
    {
        private static ViewModelsHost host;

        public static ViewModelsHost For(JobManagerFixture fixture)
        {
            lock (typeof(ViewModelsHost))
                host = host ?? new ViewModelsHost(fixture);
            host.Dialogs.Reset();
            return host;
        }

        public readonly IIoc Ioc;
        public readonly Platform Device = new Platform();
        public readonly string Url;

        public const string User = "tech3@northfield.example";
        public static readonly Guid Template = Guid.Parse("6f1c2a4e-0b7d-4c39-9e55-2d8f3a71c001");
        public const string Password = "tech3pass";

        private readonly JobManagerFixture fixture;

        private ViewModelsHost(JobManagerFixture fixture)
        {
            this.fixture = fixture;
            Url = fixture.Url;
            AddUser(Path.Combine(fixture.DataFolder, "servers", "signin", "users.json"));
            UiThread.Start();
            Ioc = new NinjectIoc();
            Ioc.BindToSelfAsSingleton<Geolocation>();
            Ioc.BindAsSingleton<IUserPreferences, UserPreferences>();
            Ioc.BindToInstanceAsSingleton<IOpenMapService>(Device);
            Ioc.BindToSelfAsSingleton<TestExtensionContainer>();

            var overrides = new Bindings.Overrides();
            overrides.SetApplication(Device);
            overrides.SetDialogService<ScriptedDialogService>();
            overrides.SetPlatformRegistry<MemoryRegistry>();
            Bindings.Bind(Ioc, overrides);

            var configurations = Ioc.Get<ServerConfigurationService>();
            configurations.Load();
            Assert.Equal("http://127.0.0.1:5090", configurations.Current.TFSWebApiAddress);
            configurations.Current = new ServerConfiguration
            {
                Name = "Tests", TFSWebApiAddress = Url, IAMServerAddress = Url + "/iam", TMServerAddress = Url,
                TMMeasurementServerAddress = Url, TMReportingServerAddress = Url, IAMForgotPasswordAddress = Url + "/iam/forgot-password"
            };
            SynchronizationService.Instance.Initialize(Url);
            Ioc.BindToInstanceAsSingleton(SynchronizationService.Instance);
            Ioc.BindToInstanceAsSingleton(ResultFileUploadProgressService.Instance);
            Ioc.BindToSelfAsSingleton<LoginModel>();
            Ioc.BindToInstanceAsSingleton<IExternalCommunicationService>(Device);
            Ioc.BindToInstanceAsSingleton<IFileService>(Device);

            var configuration = Configuration.ClientInformation("tfm", new ClientInformation()).LifestylePerJob()
                .AddLocalPersistency(new LocalPersistencyOptions { Path = Constants.JobsFolder, IsHistoryRequire = true })
                .AddStreamPersistency(new StreamPersistencyOptions { ServerAddress = Url })
                .AddTFSConfiguration(new TFSCommunicationOptions { ServerList = new Dictionary<ServerNames, string> { { ServerNames.TFSServer, Url }, { ServerNames.TMServer, Url } } })
                .AddAuthenticationCapability(new UserAuthenticationOptions { IAMServerAddress = Url + "/iam", TestFlowServerAddress = Url });
            Ioc.Get<ServiceFactory>().SetConfigurationOptions(configuration);
            Ioc.BindToSelfAsSingleton<JobModelList>();
            Ioc.BindToSelf<JobDownloadUploadService>();
            Ioc.BindToSelfAsSingleton<SynchronizationResolver>();

            // As 003's LoginObserver at start: the session state is read before any page is used.
            Get<LoginService>().Refresh();
            WaitUntil(() => Get<LoginModel>().IsLoggedIn.HasValue, "session state");
        }

        public T Get<T>() => Ioc.Get<T>();

        public ScriptedDialogService Dialogs => (ScriptedDialogService)Ioc.Get<TestFlowDialogService>();

        public ApplicationStates States => Ioc.Get<ApplicationStates>();

        /// <summary>Signs the user in through the login page (as the user types and taps) unless signed in.</summary>
        public void SignIn()
        {
            if (Get<LoginModel>().GetLoggedIn(false) && Get<IUserAuthentication>().CurrentLoginUser?.UserId == User)
                return;
            SignOut();
            var login = Get<LoginPageViewModel>();
            login.UserEmail = User;
            login.Password = Password;
            login.OnLoginClicked.Execute(null);
            WaitUntil(() => Get<LoginModel>().GetLoggedIn(false), "signed in");
        }

        /// <summary>The job list as its page shows it: synchronisation started, jobs of the signed-in user.</summary>
        public JobsViewModel Jobs()
        {
            var jobs = Get<JobsViewModel>();
            jobs.ActivateFirstTimeSynchronization();
            return jobs;
        }

        /// <summary>
        /// The creation wizard as the user goes through it: template, job name, test types (those
        /// of the template), identifiers (the fibres from..to, when given), create; returns the new
        /// job's row once it is listed.
        /// </summary>
        public JobViewModel CreateJobFromTemplate(string name, string from = null, string to = null)
        {
            var jobs = Jobs();
            // The template must be downloaded and listed (the list keeps templates apart) first. A sign-in refills
            // the list from its first sync; the selection an earlier wizard left (the template of the list before
            // the sign-out) is dropped first, or it would pass for listed.
            WaitUntil(() => { jobs.UnloadSelectedJob(); jobs.SetSelectedJob(Template); return jobs.SelectedJob != null; }, "template listed");
            Assert.Equal(new[] { ApplicationStates.Page.JobList }, States.GetPages());
            Get<CreateJobCommand>().Execute(null);
            Assert.Equal(ApplicationStates.ModalPage.BaseJobTestCreation, States.SelectedModalPage);
            var wizard = Get<BaseJobTestCreationViewModel>();
            wizard.ResetModalView();
            Assert.Equal(JobTestCreationSteps.TemplateSelection, wizard.CurrentJobTestCreationView);

            var templates = Get<TemplateListViewModel>();
            templates.TemplateList.Single(t => t.TemplateName == "Acceptance template").IsSelected = true;
            Next(templates, wizard, JobTestCreationSteps.CreateJob);
            var properties = Get<JobCreationViewModel>();
            properties.Job = name;
            Next(properties, wizard, JobTestCreationSteps.TestLink);
            Next(Get<TestLinkViewModel>(), wizard, JobTestCreationSteps.AddIdentifier);
            if (from != null)
                AddRange(wizard, "Fiber", from, to);
            Get<AddIdentifierViewModel>().NextCommand.Execute(null);
            WaitUntil(() => States.SelectedModalPage == ApplicationStates.ModalPage.None, "wizard closed");
            JobViewModel job = null;
            WaitUntil(() => (job = jobs.Jobs.FirstOrDefault(j => j.JobName == name)) != null, "job listed");
            return job;
        }

        /// <summary>Taps the job row on the edit page: it becomes the one checked job.</summary>
        public void Check(JobViewModel job)
        {
            if (!job.IsChecked)
                job.SelectCommand.Execute(null);
            WaitUntil(() => job.IsChecked && Get<JobsViewModel>().CheckedCount == 1, "job checked");
        }

        /// <summary>The jobs the server lists for the signed-in user.</summary>
        public List<JobSummary> ServerJobs() => fixture.ServerJobs();

        /// <summary>Taps the job row: its test list opens.</summary>
        public TestListViewModel OpenJob(JobViewModel job)
        {
            var jobs = Get<JobsViewModel>();
            Assert.True(jobs.OpenJobCommand.CanExecute(job));
            jobs.OpenJobCommand.Execute(job);
            WaitUntil(() => States.SelectedPage == ApplicationStates.Page.IdentifierSummary, "test list shown");
            return Get<TestListViewModel>();
        }

        /// <summary>Back from the test list to the job list, as the page's back button does.</summary>
        public void CloseJob(TestListViewModel list)
        {
            Assert.Equal(DialogMessage.None, list.CanQuit());
            Get<PopPageCommand>().Execute(null);
            WaitUntil(() => States.SelectedPage == ApplicationStates.Page.JobList, "job list shown");
        }

        /// <summary>Adds tests for the identifiers name from..to to every category of the open job.</summary>
        public void AddTests(TestListViewModel list, string name, string from, string to)
        {
            list.AddTestCommand.Execute(null);
            WaitUntil(() => States.SelectedModalPage == ApplicationStates.ModalPage.BaseJobTestCreation, "wizard shown");
            var wizard = Get<BaseJobTestCreationViewModel>();
            wizard.ResetModalView();
            Assert.Equal(JobTestCreationSteps.AddIdentifier, wizard.CurrentJobTestCreationView);
            // The ranges the form is pre-filled with are removed (each removal confirmed) first.
            foreach (var range in Get<AddIdentifierViewModel>().IdentifierTypeList.Where(i => i.IsIdentifier).ToList())
                range.RemoveIdentifierCommand.Execute(range);
            WaitUntil(() => Get<TestCreationModel>().TestIdentifierList.Count == 0, "ranges removed");
            AddRange(wizard, name, from, to);
            Get<AddIdentifierViewModel>().NextCommand.Execute(null);
            WaitUntil(() => States.SelectedModalPage == ApplicationStates.ModalPage.None, "wizard closed");
        }

        /// <summary>"Add test identifier", the range name from..to, done: back on the identifier list.</summary>
        private void AddRange(BaseJobTestCreationViewModel wizard, string name, string from, string to)
        {
            var add = Get<AddIdentifierViewModel>().IdentifierTypeList.Single(i => i.IsAddIdentifier);
            add.AddIdentifierCommand.Execute(add);
            WaitUntil(() => wizard.CurrentJobTestCreationView == JobTestCreationSteps.EditIdentifier, "identifier form");
            var edit = Get<EditIdentifierViewModel>();
            edit.TestIdentifierType = name;
            edit.TestIdentifierFrom = from;
            edit.TestIdentifierTo = to;
            Next(edit, wizard, JobTestCreationSteps.AddIdentifier);
        }

        /// <summary>The job as the server stores it.</summary>
        public JObject ServerJob(Guid jobId)
        {
            return (JObject)JObject.Parse(File.ReadAllText(Path.Combine(fixture.DataFolder, "servers", "testflow", "northfield", "jobs", jobId.ToString(), "job.json")))["job"];
        }

        public static void Next(BaseCreationViewModel step, BaseJobTestCreationViewModel wizard, JobTestCreationSteps expected)
        {
            step.NextCommand.Execute(null);
            WaitUntil(() => wizard.CurrentJobTestCreationView == expected, "wizard step " + expected);
        }

        public void SignOut()
        {
            Get<LoginService>().Logout();
        }

        /// <summary>Hands the job manager back to the JobManager tests of the same collection: their user signed in.</summary>
        public void Release()
        {
            while (States.GetModalPageCount() > 0)
                States.PopModalPage();
            States.PopupPopPage();
            States.SetRootPage(ApplicationStates.Page.JobList);
            // What the test left queued for the UI thread (a duplicate is checked there too) runs before the unchecking.
            new UiThread().RunOnUiThreadAndSynchronize(() => { });
            Get<JobsViewModel>().UncheckedJobs();
            SignOut();
            fixture.SignIn();
        }

        /// <summary>A user of its own, so the JobManager tests' jobs stay out of its job list.</summary>
        private static void AddUser(string usersFile)
        {
            var users = JArray.Parse(File.ReadAllText(usersFile));
            if (users.Any(u => (string)u["userId"] == User))
                return;
            users.Add(new JObject
            {
                ["userId"] = User, ["password"] = Password, ["firstName"] = "Lea", ["lastName"] = "Tracer", ["active"] = true,
                ["accounts"] = new JArray(new JObject { ["accountName"] = "northfield", ["accountDisplayName"] = "Northfield Networks" })
            });
            File.WriteAllText(usersFile, users.ToString());
        }

        /// <summary>Waits for a condition that background work (sync, commands run off the UI thread) makes true.</summary>
        public static void WaitUntil(Func<bool> condition, string what, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!Holds(condition))
            {
                Assert.True(DateTime.UtcNow < until, "timed out waiting: " + what + "; dialogs shown: " + string.Join(", ", host?.Dialogs.Shown ?? Enumerable.Empty<DialogMessage>()));
                Thread.Sleep(100);
            }
        }

        /// <summary>The UI thread may be changing the lists the condition reads: a changed list counts as not yet.</summary>
        private static bool Holds(Func<bool> condition)
        {
            try { return condition(); }
            catch (InvalidOperationException) { return false; }
        }

        /// <summary>The UI thread of the TaskRunner: one queue worked by one thread.</summary>
        private sealed class UiThread : IUiThreadSynchronizer
        {
            private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
            private static Thread thread;

            public static void Start()
            {
                thread = new Thread(() => { foreach (var action in Queue.GetConsumingEnumerable()) action(); }) { IsBackground = true };
                thread.Start();
                TaskRunnerThreadPool.Create(new UiThread());
            }

            public void RunOnUiThread(Action action) => Queue.Add(action);

            public void RunOnUiThreadAndSynchronize(Action action)
            {
                using (var done = new ManualResetEventSlim())
                {
                    RunOnUiThread(() => { action(); done.Set(); });
                    done.Wait();
                }
            }

            public bool IsOnUiThread() => Thread.CurrentThread == thread;
        }

        /// <summary>The container 003's Ioc builds: Ninject bindings behind Ralsanex.Mvvm.IIoc.</summary>
        private sealed class NinjectIoc : IIoc
        {
            private readonly IKernel kernel = new StandardKernel();

            public NinjectIoc() => BindToInstanceAsSingleton<IIoc>(this);
            public T Get<T>() => kernel.Get<T>();
            public object Get(Type type) => kernel.Get(type);
            public void BindToSelf<T>() => kernel.Bind<T>().ToSelf().InTransientScope();
            public void BindToSelfAsSingleton<T>() => kernel.Bind<T>().ToSelf().InSingletonScope();
            public void BindAsSingleton<T1, T2>() where T2 : T1 => kernel.Bind<T1>().To<T2>().InSingletonScope();
            public void RebindAsSingleton<T1, T2>() where T2 : T1 => kernel.Rebind<T1>().To<T2>().InSingletonScope();
            public void BindToInstanceAsSingleton<T1>(T1 instance) => kernel.Bind<T1>().ToConstant(instance).InSingletonScope();
            public void BindTypeAsSingleton<T>(Type type) => kernel.Bind<T>().To(type).InSingletonScope();
            public void Dispose() => kernel.Dispose();
        }
    }

    /// <summary>
    /// The dialogs the user answers: each shown dialog is recorded and answered at once with the
    /// next queued choice, else with its Ok button (or Cancel when it has none).
    /// </summary>
    public class ScriptedDialogService : TestFlowDialogService
    {
        private readonly ConcurrentDictionary<IDialogInfo, DialogMessage> messages = new ConcurrentDictionary<IDialogInfo, DialogMessage>();
        public readonly ConcurrentQueue<Func<DialogInfoBase, string>> Answers = new ConcurrentQueue<Func<DialogInfoBase, string>>();
        public readonly ConcurrentQueue<DialogMessage> Shown = new ConcurrentQueue<DialogMessage>();
        public readonly ConcurrentQueue<string> Texts = new ConcurrentQueue<string>();

        public void Reset()
        {
            Answers.Clear();
            Shown.Clear();
            Texts.Clear();
        }

        public override IDialogInfo GetDialogInfo(DialogMessage message)
        {
            var info = base.GetDialogInfo(message);
            messages[info] = message;
            return info;
        }

        public override void ShowDialog(IDialogInfo dialogInfo)
        {
            Shown.Enqueue(messages.TryGetValue(dialogInfo, out var message) ? message : DialogMessage.None);
            var info = (DialogInfoBase)dialogInfo;
            Texts.Enqueue(info.Message);
            info.SetDialogResponse(Answers.TryDequeue(out var answer) ? answer(info) : info.Ok ?? info.Cancel);
        }

        public override void ShowToast(string message)
        {
        }

        public override IProgressHandle DisplayProgress(string message) => new Progress();

        public override IProgressHandle DisplayProgress(string message, bool wait) => new Progress();

        private sealed class Progress : IProgressHandle
        {
            public string Message { set { } }
            public void DisposeAndWait() { }
            public void Dispose() { }
        }
    }

    public class MemoryRegistry : IPlatformRegistry
    {
        private readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();
        public string GetValue(string key) => GetValue(key, null);
        public string GetValue(string key, string defaultValue) => values.TryGetValue(key, out var value) ? value : defaultValue;
        public void SetValue(string key, string value) => values[key] = value;
    }

    /// <summary>The phone's side of the seams: what the app asks it to open, dial or show is recorded.</summary>
    public class Platform : IApplication, IExternalCommunicationService, IOpenMapService, IFileService
    {
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public string UniqueId => "device-1";
        public string AppVersion => "1.0";
        public string BuildVersion => "1.0.0";
        public string ConvertToDeviceShortDateFormat(DateTime inputDateTime) => inputDateTime.ToString("d");
        public string ConvertToDeviceTimeFormat(DateTime inputDateTime) => inputDateTime.ToString("t");
        public void Exit() => Requests.Enqueue("exit");
        public void ShowDialer(string phoneNumber) => Requests.Enqueue("dial " + phoneNumber);
        public void OpenPage(string pageURL) => Requests.Enqueue("open " + pageURL);
        public void WriteEmail(string emailAddress) => Requests.Enqueue("mail " + emailAddress);
        public void OpenMapUrl(double latitude, double longitude) => Requests.Enqueue($"map {latitude} {longitude}");
        public string GetRoot() => AppContext.BaseDirectory;
        public void OpenFile(string fileName) => Requests.Enqueue("file " + fileName);
        public void OpenReportFile(string reportUrl, string fileName) => Requests.Enqueue("report " + reportUrl);
    }
}
