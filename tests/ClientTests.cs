/*
 * Drives HttpUploadClientForm and FileHandler end to end, one test at a time, because all tests
 * share WinForms state and the static fields patched here. Each test takes a fresh consultation id
 * from NewId and copies the sample files into a new temp folder, so server records and grid rows
 * never mix between tests. Modal message boxes are closed by MessageBoxCloser, whose timer ticks
 * inside each box's modal loop. Results are read back through private fields by reflection and
 * through the form's own PTC query.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using UploadDicomClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The client's jobs against the stand-in server on 127.0.0.1:8903, which tests/run starts.
    /// </summary>
    public class ClientTests
    {
        /// <summary>
        /// Holds the three sample files, each named by its UID from Uids plus ".dcm". Only the
        /// top-level files are copied by FolderWithData.
        /// </summary>
        static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        static readonly string PtcAddress = ConfigurationManager.AppSettings["PTCServiceAddress"];
        /// <summary>
        /// Kept in ascending order because assertions compare it with server results after OrderBy.
        /// </summary>
        static readonly string[] Uids = { "1.2.3.4.100.1", "1.2.3.4.100.2", "1.2.3.4.100.3" };
        const string StudyUid = "1.2.3.4.100";

        /// <summary>
        /// Runs once before the first test. Trimming '/' and then adding one gives exactly one
        /// trailing separator whether or not the base directory had one.
        /// </summary>
        static ClientTests()
        {
            // Under Mono the BaseDirectory of xunit's test AppDomain lacks the trailing separator
            // that the program's own domain has, and FileHandler appends the file name to it.
            typeof(FileHandler).GetField("_directory", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/");
        }

        [Fact]
        public void IsDicom_accepts_part10_and_raw_datasets_only()
        {
            HttpUploadClientForm form = new HttpUploadClientForm("");
            string text = Path.Combine(NewDir(), "notes.txt");
            File.WriteAllText(text, "not an image");
            // A zero-byte file has neither a preamble nor a first tag to read, and is expected to
            // give false rather than throw.
            string empty = Path.Combine(NewDir(), "empty.dcm");
            File.WriteAllBytes(empty, new byte[0]);

            Assert.True(form.IsDicom(Path.Combine(DataDir, "1.2.3.4.100.1.dcm")));   // DICM at byte 128
            Assert.True(form.IsDicom(Path.Combine(DataDir, "1.2.3.4.100.3.dcm")));   // 08 00 16 00, no preamble
            Assert.False(form.IsDicom(text));
            Assert.False(form.IsDicom(empty));
        }

        [Fact]
        public void Start_strips_the_link_and_shows_the_form()
        {
            string[] seen = null;
            // Main blocks in Application.Run until the form closes. This timer, started
            // beforehand, finds the opened form, records its parsed fields and closes it, which
            // lets Invoke return.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                HttpUploadClientForm form = Application.OpenForms.OfType<HttpUploadClientForm>().FirstOrDefault();
                if (form == null) return;
                timer.Stop();
                seen = new[] { Field<string>(form, "accessToken"), Field<string>(form, "telemedicineId") };
                form.Close();
            };
            timer.Start();
            // Main is reached through the assembly's EntryPoint because Program is internal. The
            // lower-case scheme and the trailing slash exercise both the case-insensitive strip
            // and the trim.
            typeof(HttpUploadClientForm).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "uploaddicomclient://token42,tm42/" } });
            timer.Dispose();

            // If the form never opened, seen stays null and this comparison fails.
            Assert.Equal(new[] { "token42", "tm42" }, seen);
        }

        [Fact]
        public void AppUpdate_offers_no_update_when_the_client_is_current_or_newer()
        {
            // Against the served version file, "2" means no update is offered; "1" would have made
            // Main return before showing a form.
            Assert.Equal("2", FileHandler.AppUpdate());

            // A version file that ends with a newline, or that holds an older version.
            FieldInfo urlVersion = typeof(FileHandler).GetField("urlVersion", BindingFlags.Static | BindingFlags.NonPublic);
            // The served URL is saved so that finally can restore it, since other tests and Main's
            // own AppUpdate call read it.
            object served = urlVersion.GetValue(null);
            string file = Path.Combine(NewDir(), "version.txt");
            urlVersion.SetValue(null, new Uri(file).AbsoluteUri);
            try
            {
                // The closer is running so that any message box AppUpdate opens for these inputs
                // cannot block the test.
                using (new MessageBoxCloser())
                {
                    foreach (string text in new[] { "1.0.0.0\n", "0.9.0.0" })
                    {
                        File.WriteAllText(file, text);
                        Assert.Equal("2", FileHandler.AppUpdate());
                    }
                }
            }
            finally
            {
                urlVersion.SetValue(null, served);
            }
        }

        [Fact]
        public void SelectFolder_lists_only_files_not_registered_yet()
        {
            string id = NewId();
            string folder = FolderWithData();
            using (new MessageBoxCloser())
            using (HttpUploadClientForm form = ShowForm("token," + id))
            {
                // Registers Uids[1] for this consultation before the listing, so the folder scan
                // is expected to skip it.
                form.PostPTCService(PtcAddress, form.DraveFenUploadAdd(id, "token", Uids[1], StudyUid, "", "", "", ""), "add");
                // The sample files lie one level down in series1, so the listing has to search
                // subfolders to find any.
                form.GetAllFiles(folder);

                // Rows hold full paths; dropping the folder and extension leaves the UIDs, here
                // only the .1 and .3 files.
                Assert.Equal(new[] { Uids[0], Uids[2] }, Rows(form).Select(r => Path.GetFileNameWithoutExtension((string)r["fileName"])).OrderBy(n => n));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Upload_registers_each_file_with_its_tags(bool webClient)
        {
            string id = NewId();
            string viewUrl;
            using (MessageBoxCloser boxes = new MessageBoxCloser())
            {
                HttpUploadClientForm form = ShowForm("token," + id);
                // btPT selects the upload whose records carry imgType "0", as checked below; btXG
                // in the AI test leads to "1".
                Click(form, "btPT");
                // Cleared, the form builds the multipart body itself in Execute.
                Field<CheckBox>(form, "chbIsWebClient").Checked = webClient;
                // Read while the form is still alive, because a successful upload closes and
                // disposes it.
                viewUrl = Field<TextBox>(form, "txtViewUrl").Text;
                form.GetAllFiles(FolderWithData());
                // The row list is taken before the click; the DataRow objects stay readable after
                // the form is gone.
                List<DataRow> rows = Rows(form);
                Click(form, "btUpload");

                // Each row ends in the completed state, and its studyUid column is filled from the
                // file's tags.
                Assert.All(rows, r => Assert.Equal("上传完成", r["fileUploadState"]));
                Assert.All(rows, r => Assert.Equal(StudyUid, r["studyUid"]));
                // On success exactly one box appears, the closing notice, after which the form
                // disposes itself.
                Assert.Equal(new[] { "影像文件上传完毕，程序将关闭退出！" }, boxes.Texts);
                Assert.True(form.IsDisposed);
            }
            // Checked through a fresh form's query, since the uploading form no longer exists.
            JArray records = Registered(id);
            Assert.Equal(Uids, records.Select(r => (string)r["sopInstanceUid"]).OrderBy(u => u));
            Assert.All(records, r => Assert.Equal(StudyUid, (string)r["studyUid"]));
            Assert.All(records, r => Assert.Equal("0", (string)r["imgType"]));
            // Date and modality are read from the first record the server returns.
            Assert.Equal("20261201", (string)records[0]["studyDate"]);
            Assert.Equal("OT", (string)records[0]["modality"]);
            // The viewer that a double-click on an uploaded row opens shows the study.
            Assert.Equal(ConfigurationManager.AppSettings["ViewUrl"], viewUrl);
            // The URL is used exactly as written, including the %20 before sessionId. The returned
            // page must name every SOP instance UID of the study.
            string viewer = new WebClient().DownloadString(viewUrl + "/Garmedor/Viewer/Index?%20sessionId=renvora&StudyUID=" + StudyUid);
            Assert.All(Uids, u => Assert.Contains(u, viewer));
        }

        [Fact]
        public void Upload_covid_starts_the_ai_analysis()
        {
            string id = NewId();
            using (new MessageBoxCloser())
            {
                HttpUploadClientForm form = ShowForm("token," + id);
                // btXG selects the path that also posts each file to the AI service through
                // UploadDicomAi.
                Click(form, "btXG");
                form.GetAllFiles(FolderWithData());
                Click(form, "btUpload");
                Assert.True(form.IsDisposed);
            }
            // A GET on the AI address with the consultation id returns, under "started", the
            // instances whose analysis began.
            string started = new WebClient().DownloadString(ConfigurationManager.AppSettings["AiServiceAddress"] + "?telemedicineId=" + id);
            Assert.Equal(Uids, JObject.Parse(started)["started"].Select(u => (string)u).OrderBy(u => u));
            Assert.All(Registered(id), r => Assert.Equal("1", (string)r["imgType"]));
        }

        [Fact]
        public void Upload_covid_stops_when_the_ai_service_refuses()
        {
            using (MessageBoxCloser boxes = new MessageBoxCloser())
            using (HttpUploadClientForm form = ShowForm("token,"))
            {
                Click(form, "btXG");
                form.GetAllFiles(FolderWithData());
                Click(form, "btUpload");

                // Last() skips any earlier boxes; the final one shows the AI service's refusal
                // text.
                Assert.Equal("telemedicineId is empty", boxes.Texts.Last());
                // No row moved past the waiting state, so nothing was counted as uploaded.
                Assert.All(Rows(form), r => Assert.Equal("准备上传...", r["fileUploadState"]));
                // Unlike a successful upload, a refusal leaves the form open.
                Assert.False(form.IsDisposed);
            }
        }

        [Fact]
        public void Upload_stops_when_the_registration_is_refused()
        {
            string id = NewId();
            using (MessageBoxCloser boxes = new MessageBoxCloser())
            using (HttpUploadClientForm form = ShowForm("," + id))
            {
                Click(form, "btPT");
                // The server refuses a registration with an empty token by returning "1", while a
                // successful query returns "0".
                Assert.Equal("1", form.PostPTCService(PtcAddress, form.DraveFenUploadAdd(id, "", Uids[0], StudyUid, "", "", "", ""), "add"));
                form.GetAllFiles(FolderWithData());
                Click(form, "btUpload");

                Assert.Equal("accessToken is empty", boxes.Texts.Last());
                Assert.All(Rows(form), r => Assert.Equal("准备上传...", r["fileUploadState"]));
            }
            // Neither the direct call nor the upload left a record for this consultation.
            Assert.Empty(Registered(id));
        }

        static HttpUploadClientForm ShowForm(string paraStr)
        {
            HttpUploadClientForm form = new HttpUploadClientForm(paraStr);
            // DoEvents handles the messages queued by Show, so the form is fully shown before any
            // button is clicked.
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Find searches nested containers too. If no control has that name, indexing the empty
        /// result throws.
        /// </summary>
        static void Click(Form form, string button)
        {
            ((Button)form.Controls.Find(button, true)[0]).PerformClick();
        }

        static T Field<T>(object target, string name)
        {
            // If the field name is wrong, GetField returns null and this throws
            // NullReferenceException.
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        static List<DataRow> Rows(HttpUploadClientForm form)
        {
            // A copied list lets callers read the rows even after the table or form changes.
            return Field<DataTable>(form, "dicomFilesDT").Rows.Cast<DataRow>().ToList();
        }

        /// <summary>What the PTC stand-in holds for a consultation, through the form's query.</summary>
        static JArray Registered(string telemedicineId)
        {
            using (HttpUploadClientForm form = new HttpUploadClientForm("token," + telemedicineId))
            {
                // The "0" status is asserted first. The reply JSON is then taken from the field
                // where the form keeps it, with the records under "body".
                Assert.Equal("0", form.PostPTCService(PtcAddress, form.DraveFenUploadQuery(telemedicineId, "token"), "query"));
                return (JArray)JObject.Parse(Field<string>(form, "uploadQueryResult"))["body"];
            }
        }

        static string NewId()
        {
            // 32 hex digits without dashes, used both as a consultation id and as a folder name.
            return Guid.NewGuid().ToString("N");
        }

        static string NewDir()
        {
            // CreateDirectory also creates the shared parent folder on first use and returns the
            // new folder.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "UploadDicomClientTests", NewId())).FullName;
        }

        /// <summary>A folder whose DICOM files all lie in a subfolder.</summary>
        static string FolderWithData()
        {
            string folder = NewDir();
            string sub = Directory.CreateDirectory(Path.Combine(folder, "series1")).FullName;
            foreach (string file in Directory.GetFiles(DataDir))
            {
                // Every sample goes into series1, so the returned folder itself holds no files.
                File.Copy(file, Path.Combine(sub, Path.GetFileName(file)));
            }
            return folder;
        }

        /// <summary>
        /// MessageBox.Show is modal: this closes each message box the form opens and keeps its text.
        /// </summary>
        sealed class MessageBoxCloser : IDisposable
        {
            /// <summary>
            /// A WinForms timer ticks on the UI thread, so it fires inside the modal loop that
            /// MessageBox.Show runs.
            /// </summary>
            readonly Timer timer = new Timer { Interval = 50 };
            public readonly List<string> Texts = new List<string>();

            public MessageBoxCloser()
            {
                timer.Tick += (s, e) =>
                {
                    // Boxes are matched by the type name Mono's MessageBox uses. ToList takes a
                    // snapshot because Close removes forms from OpenForms during the loop.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        // The text is read from the box's private field before it is closed.
                        Texts.Add(Field<string>(box, "msgbox_text"));
                        box.Close();
                    }
                };
                timer.Start();
            }

            public void Dispose()
            {
                // Disposing stops the timer, so any box opened after this stays open.
                timer.Dispose();
            }
        }
    }
}
