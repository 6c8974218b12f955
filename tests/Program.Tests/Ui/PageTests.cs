using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Host;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.ui;
using es.talsaro.utils.debug;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace Program.Tests.Ui
{
    /// <summary>The headless Android platform of stubs/Mono.Android with the app's resources loaded.</summary>
    public class UiFixture
    {
        public UiFixture()
        {
            Assembly.Load("dranonix.Android"); // the head's effects and dependencies, found by Init as on the phone
            // The collection's fixture may have started the dependency service before this platform was loaded.
            typeof(DependencyService).GetField("s_initialized", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            Forms.Init(null, null);
            MainThread.Invoke(() => { if (!(Application.Current is dranonix.App)) new dranonix.App(); });
            PageAppointment.Appointment = PageTests.Job("Calle 1");
        }
    }

    [Collection("App")]
    public class PageTests : IClassFixture<UiFixture>
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static readonly Dictionary<string, Func<Page>> pages = new Dictionary<string, Func<Page>>
        {
            ["Init"] = () => new PageInit(), ["InitialSettings"] = () => new PageInitialSettings(), ["InitAccess"] = () => new PageInitAccess(),
            ["Register"] = () => new PageRegister(), ["DataPrivacy"] = () => new PageDataPrivacy(), ["Login"] = () => new PageLogin(null, null),
            ["RequestNewPassword"] = () => new PageRequestNewPassword(), ["Users"] = () => new PageUsers(), ["Dashboard2"] = () => new PageDashboard2(),
            ["Dashboard"] = () => new PageDashboard(), ["FinishedAppointment"] = () => new PageFinishedAppointment(), ["NewAppointment"] = () => new PageNewAppointment(),
            ["Appointment"] = () => new PageAppointment(PageAppointment.Appointment), ["AppointmentInfo"] = () => new PageAppointmentInfo(),
            ["Image"] = () => new PageImage(new DTOAppointmentDetailImage()), ["CheckIn"] = () => new PageAppointmentCheckIn(),
            ["Gallery"] = () => new PageAppointmentGallery(EImageType.Photo), ["Sketch"] = () => new PageAppointmentSketch(),
            ["Change"] = () => new PageAppointmentChange(), ["Injured"] = () => new PageAppointmentInjured(), ["Vehicle"] = () => new PageAppointmentVehicle(),
            ["WorkDone"] = () => new PageAppointmentWorkDone(), ["Scale"] = () => new PageAppointmentScale(ETypeActionScale.Null),
            ["Summary"] = () => new PageAppointmentSummary(), ["Signature"] = () => new PageAppointmentSignature(new DTOAppointmentDetailCloseAppointment()),
            ["ListBudgets"] = () => new PageAppointmentListBudgets(), ["Budget"] = () => new PageAppointmentBudget(), ["Issues"] = () => new PageIssues(new List<DTOIssue>()),
            ["Settings"] = () => new PageSettings(), ["About"] = () => new PageAbout(), ["GoodPractices"] = () => new PageGoodPractices(),
            ["PreviewImage"] = () => new PagePreviewImageAppointmentManager(ImageSource.FromFile("photo.jpg"), new DTODocument("")),
        };

        public static IEnumerable<object[]> PageNames => pages.Keys.Select(k => new object[] { k });

        internal static DTOAppointment Job(string address) =>
            new DTOAppointment { Address = address, PostalCode = "28001", Population = "Madrid", Province = "Madrid", Phones = new List<DTOPhone>(), Detail = new List<DTOAppointmentDetail>() };

        static object Member(object o, string name) =>
            (object)o.GetType().GetField(name, All)?.GetValue(o) ?? o.GetType().GetProperty(name, All).GetValue(o);

        static object Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, All).Invoke(o, args);

        [Theory]
        [MemberData(nameof(PageNames))]
        public void Each_page_of_the_jobs_is_created_with_its_named_elements(string name)
        {
            Page page = MainThread.Invoke(pages[name]);
            var elements = page.GetType().GetFields(All | BindingFlags.DeclaredOnly).Where(f => typeof(Element).IsAssignableFrom(f.FieldType)).ToList();
            Assert.NotEmpty(elements);
            Assert.All(elements, f => Assert.NotNull(f.GetValue(page)));
        }

        [Fact]
        public void PageAppointment_keeps_the_toolbar_items_that_apply_to_a_local_work_order()
        {
            var page = MainThread.Invoke(() => { var job = Job("Calle 1"); job.isLocal = true; return new PageAppointment(job); });
            Assert.Equal(new[] { "tiPhone", "tiDataInsured", "tiDelete", "tiShare" }, page.ToolbarItems.Select(t => t.StyleId));
        }

        [Fact]
        public async Task A_sketch_is_saved_as_a_sketch_image_of_the_work_order()
        {
            DTOAppointment job = Job("Calle 2");
            Assert.True(await new Appointments().insertLocalAsync(job));
            PageAppointment.Appointment = job;
            MainThread.Invoke(() =>
            {
                var page = new PageAppointmentSketch();
                new NavigationPage(new ContentPage()).PushAsync(page);
                var canvas = (SKCanvasView)Member(page, "skcvSketch");
                canvas.SendTouch(SKTouchAction.Pressed, new SKPoint(10, 10));
                canvas.SendTouch(SKTouchAction.Moved, new SKPoint(80, 60));
                canvas.SendTouch(SKTouchAction.Released, new SKPoint(80, 60));
                ((IMenuItemController)page.ToolbarItems[0]).Activate();
            });
            Func<DTOAppointmentDetailImage> sketch = () => job.Detail.Select(d => d.ObjectValue).OfType<DTOAppointmentDetailImage>().FirstOrDefault(i => i.Type == EImageType.Sketch);
            Assert.True(await App.AppFixture.Eventually(() => Task.FromResult(sketch() != null)));
            Assert.True(System.IO.File.Exists(new es.talsaro.pgamobile.v2.dataaccess.Path().ImagePath + sketch().Name));
        }

        [Fact]
        public void Dashboard_filters_read_the_picker_texts()
        {
            DateTime today = DateTime.Today;
            DTOAppointment yesterday = Job("Ayer"), noon = Job("Hoy"), later = Job("Luego"), noDate = Job("Sin cita"), unassigned = Job("Quitado");
            yesterday.FromDateTime = today.AddDays(-1); noon.FromDateTime = today.AddHours(12); later.FromDateTime = today.AddDays(10);
            yesterday.AgreedAppointment = noon.AgreedAppointment = later.AgreedAppointment = true;
            unassigned.LocalStatus = EAppointmentState.Unassigned;
            MainThread.Invoke(() =>
            {
                var page = new PageDashboard2();
                page.GetType().GetProperty("fetchDTOAppointmentList", All).SetValue(page, new List<DTOAppointment> { yesterday, noon, later, noDate });
                ((List<DTOAppointment>)Member(page, "IDTOAppointmentsFinished")).AddRange(new[] { unassigned, noon });
                var inProgress = (IEnumerable<DTOAppointment>)Member(page, "ocIDTOAppointments");
                var picker = (Picker)Member(page, "pkSeePartBySelecction");
                Type type = page.GetType().GetMethod("LoadFilterOptions", All).GetParameters()[0].ParameterType;

                picker.SelectedIndex = 1;
                Call(page, "LoadFilterOptions", Enum.Parse(type, "AppointmentsInProgress"));
                Assert.Equal(new[] { noon }, inProgress);
                picker.SelectedItem = "Partes caducados";
                Call(page, "LoadFilterOptions", Enum.Parse(type, "AppointmentsInProgress"));
                Assert.Equal(new[] { yesterday }, inProgress);
                picker.SelectedIndex = 0;
                Call(page, "LoadFilterOptions", Enum.Parse(type, "AppointmentsInProgress"));
                Assert.Equal(new[] { yesterday, noon, later }, inProgress);
                ((SearchBar)Member(page, "sbSearchAppointment")).Text = "luego";
                Assert.Equal(new[] { later }, inProgress);

                Call(page, "LoadFilterOptions", Enum.Parse(type, "AppointmentsNoAgreeds"));
                Assert.Equal(new[] { noDate }, (IEnumerable<DTOAppointment>)Member(page, "ocIDTOAppointmentsNoAgreed"));
                ((Picker)Member(page, "pkSeePartByDateFinished")).SelectedItem = "Partes desasignados";
                Assert.Equal(new[] { unassigned }, (IEnumerable<DTOAppointment>)Member(page, "ocIDTOAppointmentsFinished"));
            });
        }

        [Fact]
        public void PageSettings_stores_each_switch()
        {
            var stored = new Dictionary<string, string>
            {
                ["swOptionVisualizationMode"] = "ActiveGroupAppointment", ["swOptionEnableSignatureEmploy"] = "EnableSignatureEmploy",
                ["swOptionEnableSignatureClient"] = "EnableSignatureClient", ["swOptionSeeNoticeNumber"] = "SeeNoticeNumber", ["swActivateBudget"] = "BudgetActivate",
                ["swSyncInBackground"] = "SyncInBackground", ["swNotFetchInForegroundWhenSync"] = "NotFetchInForegroundWhenSync",
                ["swNotPerformAutomaticSync"] = "NotPerformAutomaticSync", ["swSendVerboseLogs"] = "SendVerboseLogs", ["swSendDebugLogs"] = "SendDebugLogs",
                ["swShowWorkordersTodayByDefault"] = "ShowTodayWorkordersByDefault", ["swUseLicenseTesting"] = "UseTestingLicense", ["swKeepDisplayOn"] = "KeepScreenOn",
                ["swNoPromptUpdateWorkorder"] = "NoPromptUpdateWorkorder", ["swNotStoreLogs"] = "NotStoreLogs",
                ["swCheckChangeAppointmentInRemote"] = "CheckAppointmentChangesInRemote", ["swEnhancedTelemetryFetchAndFill"] = "EnhancedTelemetryInFetchAndFill",
                ["swNotShowMapInCheckinPage"] = "NotShowMapsInCheckinPage",
            };
            var logLevels = Log.LogLevelToStore;
            MainThread.Invoke(() =>
            {
                var page = new PageSettings();
                var rows = ((IEnumerable<DTOItem>)((ListView)Member(page, "lvSettings")).ItemsSource).ToList();
                Assert.Equal(stored.Count, rows.Count);
                bool[] before = rows.Select(r => r.SwitchToogled).ToArray();
                foreach (bool flip in new[] { true, false })
                {
                    for (int i = 0; i < rows.Count; i++)
                    {
                        rows[i].SwitchToogled = before[i] ^ flip;
                        Call(page, "SettingChangeSwitch", new Switch { BindingContext = rows[i] }, EventArgs.Empty);
                    }
                    using (var options = new Options())
                        for (int i = 0; i < rows.Count; i++)
                            Assert.Equal(before[i] ^ flip, (bool)typeof(Options).GetProperty(stored[rows[i].SwitchName]).GetValue(options));
                }
            });
            Log.LogLevelToStore = logLevels;
        }
    }
}
