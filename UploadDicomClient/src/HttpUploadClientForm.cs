/*
 * Lets the user pick a folder tree of DICOM files, uploads each one to a configured server, and
 * then registers the metadata the server returns with a separate JSON service. The constructor
 * reads config and the "accessToken,telemedicineId" argument, and Load creates the columns of
 * dicomFilesDT, which the grid shows. Choosing a folder runs GetAllFiles, which first posts a
 * query so PostPTCService stores the already-registered records in uploadQueryResult, then adds
 * only DICOM files whose name, less its extension, does not appear there. The upload button walks
 * the pending rows: FileUpload sends the file, an optional AI step runs when isXG is "1", the
 * "Result" object is parsed, and DraveFenUploadAdd's JSON is posted with action "add" before the
 * row is marked done. The columns must exist before any folder is chosen, and the query must run
 * before filtering.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Net.Security;
using System.Configuration;
using UploadDicomClient.zenritra;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace UploadDicomClient
{
    /// <summary>
    /// 上传客户端窗口
    /// </summary>
    public class HttpUploadClientForm : Form
    {
        private Button btUpload;
        private ProgressBar progressBar1;
        private Label lblSize;
        private Label lblState;
        private Label lblSpeed;
        private Label lblTime;
        private Button btSelectFiles;
        private FolderBrowserDialog folderBrowserDialog1;
        /// <summary>
        /// Bound to dicomFilesDT; its column DataPropertyNames match the table's column names, so
        /// values reach the grid by name.
        /// </summary>
        private DataGridView fileGV;
        private Label label1;
        private Label finishCountsTXT;
        private TextBox txtUploadServerAddress;
        private DataGridViewTextBoxColumn fileID;
        private DataGridViewTextBoxColumn fileName;
        private DataGridViewTextBoxColumn fileUploadState;
        private DataGridViewTextBoxColumn studyUid;
        private Label label2;
        private Label label3;
        private TextBox txtViewUrl;
        /// <summary>
        /// Rows hold fileID, fileName, fileUploadState and studyUid, in the column order set in
        /// Load. GetAllFiles appends rows and never clears the table, so choosing a second folder
        /// adds to the existing list.
        /// </summary>
        private DataTable dicomFilesDT = new DataTable();
        private CheckBox chbIsWebClient;
        /// <summary>
        /// Set only by the constructor, and only when its argument splits into exactly two parts;
        /// otherwise it stays empty and is still sent in every request.
        /// </summary>
        private string telemedicineId = string.Empty;
        private string accessToken = string.Empty;
        /// <summary>
        /// Raw response text of the latest "query" call. GetAllFiles filters with a plain substring
        /// test on it, not with parsed JSON.
        /// </summary>
        private string uploadQueryResult = string.Empty;
        /// <summary>
        /// Running value for the fileID column; it is never reset, so numbering continues across
        /// folder selections.
        /// </summary>
        private int fileCounts = 0;
        /// <summary>
        /// Holds "0" unless btXG_Click sets it to "1". It decides whether the AI upload step runs
        /// and is sent as imgType.
        /// </summary>
        private string isXG = "0";
        /// <summary>
        /// Fills the whole form with the two mode buttons and must be dismissed before the upload
        /// controls can be used.
        /// </summary>
        private Panel pnEnter;
        private Button btPT;
        private Button btXG;
        private Sunisoft.IrisSkin.SkinEngine skinEngine1;
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="ParaStr">传递参数：accessToken,telemedicineId</param>
        public HttpUploadClientForm(string ParaStr)
        {
            InitializeComponent();
            // Replaces the skin engine that InitializeComponent created with one bound to this
            // form, so the skin file below applies to it.
            skinEngine1 = new Sunisoft.IrisSkin.SkinEngine(this);
            skinEngine1.SkinFile = Application.StartupPath + "//SteelBlue.ssk";
            // Config values overwrite the designer's default addresses; both text boxes are
            // hidden, so config is the only way to change them.
            this.txtUploadServerAddress.Text = ConfigurationManager.AppSettings["UploadServerAddress"];
            this.txtViewUrl.Text = ConfigurationManager.AppSettings["ViewUrl"];
            // Only an exact "0" hides the choice panel, leaving isXG at "0"; any other value, or a
            // missing key, shows the panel.
            if (ConfigurationManager.AppSettings["isXG"] == "0")
            {
                pnEnter.Visible = false;
            }
            // For example, "tok,42" gives accessToken "tok" and telemedicineId "42". "a,b,c" has
            // three parts, so both fields stay empty.
            string[] getPara = ParaStr.Split(",".ToCharArray());
            if (getPara.Length == 2)
            {
                accessToken = getPara[0];
                telemedicineId = getPara[1];
            }
        }

        /// <summary>
        /// 执行WebClient上传
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string WebClientExecute(string fileName)
        {
            try
            {
                // UploadFile sends the file as a multipart POST to the upload address and returns
                // the raw response body, decoded here as UTF-8.
                WebClient wclient = new WebClient();
                byte[] responseByte = wclient.UploadFile(txtUploadServerAddress.Text, fileName);
                return Encoding.UTF8.GetString(responseByte);

            }
            catch (Exception e)
            {
                // On failure the error is shown and an empty string is returned; BtUpload_Click
                // stops its loop when it sees an empty result.
                MessageBox.Show(e.Message, "文件上传异常");
                return string.Empty;

            }
        }
        /// <summary>
        /// 执行HttpWebRequest上传
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public string Execute(UploadParameterType parameter)
        {
            //将传入的文件流读到MemoryStream中
            try
            {
                // The whole multipart body, file included, is built in memory first so its exact
                // length can be set as ContentLength. Memory use therefore grows with file size.
                using (MemoryStream postMemStream = new MemoryStream())
                {
                    //拼装传入的form参数，以便随文件一起传到服务器
                    string boundary = string.Format("----{0}", DateTime.Now.Ticks.ToString("x"));
                    // The boundary comes from the current tick count in hex. Each part opens with
                    // "--boundary\r\n", and the body ends with "\r\n--boundary--\r\n".
                    string beginBoundaryStr = string.Format("--{0}\r\n", boundary);
                    string endBoundaryStr = string.Format("\r\n--{0}--\r\n", boundary);
                    //将前置片段写入流中
                    byte[] beginBoundaryBytes = parameter.Encoding.GetBytes(beginBoundaryStr);
                    byte[] endBoundaryBytes = parameter.Encoding.GetBytes(endBoundaryStr);
                    postMemStream.Write(beginBoundaryBytes, 0, beginBoundaryBytes.Length);

                    //传入的POST的from值
                    if (parameter.PostParameters != null && parameter.PostParameters.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> postedPara in parameter.PostParameters)
                        {

                            // Each form field is followed by the next opening delimiter, so the
                            // file part written after the loop always starts on a fresh part.
                            // FileUpload passes an empty dictionary, so this loop does not run
                            // there.
                            string itemHeader = string.Format("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n{2}", postedPara.Key, postedPara.Value, beginBoundaryStr);
                            byte[] itemHeaderBytes = parameter.Encoding.GetBytes(itemHeader);
                            postMemStream.Write(itemHeaderBytes, 0, itemHeaderBytes.Length);
                        }
                    }

                    //上传文件的头
                    string fileHeader = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n",parameter.FileNameKey, parameter.FileNameValue, "application/octet-stream");
                    // FileUpload sets only Url, UploadStream, FileNameValue and PostParameters, so
                    // FileNameKey and Encoding come from whatever UploadParameterType supplies by
                    // default.
                    byte[] fileHeaderBytes = parameter.Encoding.GetBytes(fileHeader);
                    postMemStream.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);

                    //获取文件，并以流的形式循环写入内存，准备HttpWebRequest请求使用
                    byte[] buffer = new byte[1024 * 4];
                    // Copies the file in 4 KB chunks until Read returns 0. An empty file yields a
                    // file part with no content.
                    int bytesRead = parameter.UploadStream.Read(buffer, 0, buffer.Length);
                    //循环写入目标object
                    while (bytesRead > 0)
                    {
                        postMemStream.Write(buffer, 0, bytesRead);
                        bytesRead = parameter.UploadStream.Read(buffer, 0, buffer.Length);
                    }
                    postMemStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
                    var data = postMemStream.ToArray();
                    //创建使用流里面的数据作为消息体的请求对象
                    HttpWebRequest webRequest = WebRequest.Create(new Uri(parameter.Url, UriKind.RelativeOrAbsolute)) as HttpWebRequest;
                    webRequest.Method = "POST";
                    // These values are in milliseconds, so 300000000 ms is about 83 hours for both
                    // the connect/response wait and each read or write.
                    webRequest.Timeout = 300000000;
                    webRequest.ReadWriteTimeout = 300000000;
                    webRequest.ContentType =string.Format("multipart/form-data; boundary={0}",boundary);
                    webRequest.ContentLength = data.Length;
                    // 判断是否https请求
                    if (Regex.IsMatch(parameter.Url, @"^https://"))
                    {
                        // ServicePointManager settings are process-wide, so after one https upload
                        // they also apply to later requests, including PostPTCService calls.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                        ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                    }
                    // The request stream is written in one call from the prepared array; its
                    // length must equal ContentLength set above.
                    using (Stream requestStream = webRequest.GetRequestStream())
                    {
                        requestStream.Write(data, 0, data.Length);
                        requestStream.Close();
                    }
                    using (HttpWebResponse response = webRequest.GetResponse() as HttpWebResponse)
                    {
                        // The response is decoded with the same Encoding used to build the body.
                        using (StreamReader reader = new StreamReader(response.GetResponseStream(), parameter.Encoding))
                        {
                            string serverResult = reader.ReadToEnd();
                            reader.Close();
                            return serverResult;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Hides the progress items, reports the error and returns empty, which makes
                // BtUpload_Click stop before marking the row.
                SetItemVisible(false);
                MessageBox.Show(e.Message, "文件上传异常");
                return string.Empty;

            }
        }

        /// <summary>
        /// 验证服务端证书
        /// </summary>
        /// <returns></returns>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts a server certificate only when the SSL layer reports no policy errors at
            // all.
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// 上传客户端
        /// </summary>        
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtUpload_Click(object sender, EventArgs e)
        {
            // The outer finally re-enables both buttons on every exit, including the early returns
            // and the exception path inside.
            try
            {
                try
                {
                    // Counts finished rows, including rows already marked done, so the label and
                    // progress bar reflect the whole table.
                    int i = 0;
                    btUpload.Enabled = false;
                    btSelectFiles.Enabled = false;
                    // Rows already finished in an earlier click are skipped below, so clicking
                    // again after a stop resumes with the first unfinished row.
                    progressBar1.Maximum = dicomFilesDT.Rows.Count;
                    for (int j = 0; j < dicomFilesDT.Rows.Count; j++)
                    {
                        // If every row is already finished, the loop ends without the closing
                        // message.
                        if (dicomFilesDT.Rows[j]["fileUploadState"].ToString() == "上传完成")
                        {
                            i++;
                            continue;
                        }
                        string fileName = string.Empty;
                        string fileUploadResult = string.Empty;
                        string sopInstanceUid = string.Empty;
                        string studyUid = string.Empty;
                        string studyDate = string.Empty;
                        string studyTime = string.Empty;
                        string accessionNumber = string.Empty;
                        string modality = string.Empty;
                        string postJson = string.Empty;
                        SetItemVisible(true);
                        this.finishCountsTXT.Text = i.ToString() + "/" + dicomFilesDT.Rows.Count.ToString();
                        // The loop runs on the UI thread, so DoEvents lets the label and bar
                        // repaint between files; the buttons are disabled, so clicks on them have
                        // no effect meanwhile.
                        Application.DoEvents();
                        fileName = dicomFilesDT.Rows[j]["fileName"].ToString();
                        //调用Http客户端文件上传
                        fileUploadResult = FileUpload(fileName);
                        // 新冠会诊增加步骤调用ai并保存结果
                        if (isXG == "1")
                        {
                            // Runs after the main upload but before its response is checked. A
                            // nonzero ret shows the message and ends the whole loop, leaving this
                            // row pending.
                            ApiResponse aiResponse = UploadAndLaunchAi.UploadDicomAi(fileName, telemedicineId);
                            if (aiResponse.ret != 0)
                            {
                                MessageBox.Show(aiResponse.msg);
                                return;
                            }
                        }

                        object oResult = JsonConvert.DeserializeObject(fileUploadResult);
                        // An empty response, for example from a failed upload, ends the loop
                        // without registering or marking the row.
                        if (fileUploadResult == string.Empty || fileUploadResult == null)
                            return;
                        // Each field is read only when present in the "Result" object and is
                        // otherwise sent as an empty string. For example,
                        // {"Result":{"studyUid":"1.2"}} gives studyUid "1.2" and empty values for
                        // the rest. A non-object "Result" throws at the cast and is reported by
                        // the catch below.
                        if (JObject.Parse(fileUploadResult) != null)
                            if (JObject.Parse(fileUploadResult).ContainsKey("Result"))
                                if (JObject.Parse(fileUploadResult)["Result"] != null)
                                {
                                    JObject resultJson = (JObject)JObject.Parse(fileUploadResult)["Result"];
                                    if (resultJson != null)
                                    {
                                        if (resultJson.ContainsKey("studyUid"))
                                            if (resultJson["studyUid"] != null)
                                            {
                                                studyUid = resultJson["studyUid"].ToString();
                                            }
                                        if (resultJson.ContainsKey("sopInstanceUid"))
                                            if (resultJson["sopInstanceUid"] != null)
                                            {
                                                sopInstanceUid = resultJson["sopInstanceUid"].ToString();
                                            }
                                        if (resultJson.ContainsKey("studyDate"))
                                            if (resultJson["studyDate"] != null)
                                            {
                                                studyDate = resultJson["studyDate"].ToString();
                                            }
                                        if (resultJson.ContainsKey("studyTime"))
                                            if (resultJson["studyTime"] != null)
                                            {
                                                studyTime = resultJson["studyTime"].ToString();
                                            }
                                        if (resultJson.ContainsKey("accessionNumber"))
                                            if (resultJson["accessionNumber"] != null)
                                            {
                                                accessionNumber = resultJson["accessionNumber"].ToString();
                                            }
                                        if (resultJson.ContainsKey("modality"))
                                            if (resultJson["modality"] != null)
                                            {
                                                modality = resultJson["modality"].ToString();
                                            }
                                    }
                                }
                        //添加该文件信息到数据库
                        postJson = this.DraveFenUploadAdd(telemedicineId, accessToken, sopInstanceUid, studyUid, studyDate, studyTime, accessionNumber, modality);
                        // "1" means the service call failed or reported an error; the loop stops
                        // and this row stays pending. Any other return, including an empty one
                        // when the reply has no header, counts as success.
                        string postServiceResult = PostPTCService(ConfigurationManager.AppSettings["PTCServiceAddress"], postJson, "add");
                        if (postServiceResult == "1")//接口报错
                        {
                            return;
                        }
                        //更新进度条
                        //fileGV文件对应项赋值
                        dicomFilesDT.Rows[j]["studyUid"] = studyUid;
                        this.dicomFilesDT.Rows[j]["fileUploadState"] = "上传完成";
                        // Rebinding after each change makes the grid show the new state and
                        // triggers a repaint, so FileGV_RowPrePaint colours the finished row.
                        this.fileGV.DataSource = dicomFilesDT;
                        i++;
                        progressBar1.Value = i;
                        progressBar1.Refresh();
                        this.finishCountsTXT.Text = i.ToString() + "/" + dicomFilesDT.Rows.Count.ToString();
                        Application.DoEvents();
                        //上传结束提示
                        if (i == dicomFilesDT.Rows.Count)
                        {
                            MessageBox.Show("影像文件上传完毕，程序将关闭退出！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            //关闭客户端
                            Close();
                        }
                    }

                    btUpload.Enabled = true;
                    btSelectFiles.Enabled = true;
                }
                catch (Exception ex)
                {
                    // Any exception ends the loop after showing its message; rows already marked
                    // keep their state.
                    MessageBox.Show(ex.Message);
                    return;
                }
            }
            finally
            {
                btUpload.Enabled = true;
                btSelectFiles.Enabled = true;
            }
        }

        /// <summary>
        /// The checkbox starts checked in the designer and is hidden, so the WebClient path is
        /// taken unless that default changes.
        /// </summary>
        private string FileUpload(string fileName)
        {
            string responseStr = string.Empty;
            //是否选择了WebClient方式
            if (chbIsWebClient.Checked)
            {
                responseStr = WebClientExecute(fileName);
            }
            else
            {
                // The file stays open for reading until Execute returns, then the using block
                // closes it.
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    IDictionary<string, string> parameters = new Dictionary<string, string>();
                    // Path.GetFileName sends only the bare file name as the multipart filename,
                    // not the full local path.
                    UploadParameterType parameter = new UploadParameterType { Url = txtUploadServerAddress.Text, UploadStream = fileStream, FileNameValue = Path.GetFileName(fileName), PostParameters = parameters };
                    responseStr = Execute(parameter);

                }
            }
            return responseStr;
        }
        //选择文件按钮响应事件
        private void BtSelectFiles_Click(object sender, EventArgs e)
        {
            string selectedPath = "";
            // A new dialog is created on each click, so it does not remember the previously chosen
            // folder.
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            //文件选择对话框的描述
            folderDialog.Description = "请选择一个文件夹";
            //文件夹对话框是不是包含新建文件夹
            folderDialog.ShowNewFolderButton = false;
            if (selectedPath != "")
            {
                folderDialog.SelectedPath = selectedPath;
            }
            //当用户点击确定的时候
            if (folderDialog.ShowDialog() == DialogResult.OK)
            {
                //获取用户选择的具体文件夹路径。
                if (folderDialog.SelectedPath == "")
                {
                    MessageBox.Show("您没有选择对应的上传文件夹！");
                    return;
                }
                else
                {
                    selectedPath = folderDialog.SelectedPath;
                    //开始调用文件夹下文件
                    this.uploadQueryResult = string.Empty;
                    GetAllFiles(folderDialog.SelectedPath);
                }
            }

        }
        /// <summary>
        /// 获取指定目录中dicom格式文件
        /// </summary>
        /// <param name="paraDir"></param>
        public void GetAllFiles(string paraDir)
        {
            try
            {
                // Recurses into every subfolder. Each call re-posts the query before filtering its
                // own files, so one service round trip is made per directory.
                DirectoryInfo dirInfo = new DirectoryInfo(paraDir);
                FileInfo[] fileInfos = dirInfo.GetFiles();
                DirectoryInfo[] dirInfos = dirInfo.GetDirectories();
                string postJson = string.Empty;
                string sopInstanceUid = string.Empty;
                SetItemVisible(false);
                postJson = this.DraveFenUploadQuery(this.telemedicineId, this.accessToken);
                // The return value is ignored; the useful effect is that PostPTCService stores the
                // response in uploadQueryResult. On a transport failure it returns before storing
                // anything, so uploadQueryResult keeps its cleared value and no file is filtered
                // out.
                PostPTCService(ConfigurationManager.AppSettings["PTCServiceAddress"], postJson, "query");
                foreach (var fileInfo in fileInfos)
                {
                    //文件名称是去掉后缀
                    if (fileInfo.Name.LastIndexOf(".") > 0)
                    {
                        // Builds the exact text searched for in the query response. For example,
                        // "abc.dcm" gives "sopInstanceUid":"abc". A name with no dot, or only a
                        // leading dot, is used whole.
                        sopInstanceUid = "\"sopInstanceUid\":\"" + fileInfo.Name.Remove(fileInfo.Name.LastIndexOf(".")) + "\"";

                    }
                    else
                    {
                        sopInstanceUid = "\"sopInstanceUid\":\"" + fileInfo.Name + "\"";
                    }
                    if (IsDicom(fileInfo.FullName))
                    {
                        // A plain substring test: a file is skipped only when the response
                        // contains that key and value with exactly this quoting and no space after
                        // the colon.
                        if (!uploadQueryResult.Contains(sopInstanceUid))
                        {
                            this.fileCounts++;
                            // Values map to the Load column order fileID, fileName,
                            // fileUploadState; studyUid is left empty until the upload succeeds.
                            this.dicomFilesDT.Rows.Add(fileCounts, fileInfo.FullName, "准备上传...");
                        }
                    }
                    else
                    {
                        // Returning here ends this folder's scan, including its subfolders and its
                        // DataSource assignment. Rows already added are kept, and a calling level
                        // continues with its remaining folders.
                        MessageBox.Show("存在不是dicom格式的文件：" + fileInfo.FullName, "请核对文件类型");
                        return;
                    }
                }
                foreach (var dirInf in dirInfos)
                {
                    GetAllFiles(dirInf.FullName);
                }
                // Binds after each directory level, so the outermost call binds last with the
                // complete table.
                fileGV.DataSource = dicomFilesDT;

            }
            catch (Exception e)
            {
                // Errors such as unreadable folders or files are reported and end the scan of this
                // level only.
                MessageBox.Show(e.Message, "提示");
            }
        }
        private void HttpUploadClientForm_Load(object sender, EventArgs e)
        {
            this.SetItemVisible(false);
            // Column order must match the value order used by Rows.Add in GetAllFiles.
            dicomFilesDT.Columns.Add("fileID", typeof(Int32));
            dicomFilesDT.Columns.Add("fileName", typeof(String));
            dicomFilesDT.Columns.Add("fileUploadState", typeof(String));
            dicomFilesDT.Columns.Add("studyUid", typeof(String));
        }
        /// <summary>
        /// Shows or hides the progress label and bar together.
        /// </summary>
        private void SetItemVisible(bool isVisible)
        {
            this.finishCountsTXT.Visible = isVisible;
            this.progressBar1.Visible = isVisible;
        }
        /// <summary>
        /// 双击文件项，打开查看
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileGV_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // A null CurrentRow throws here and is reported by the catch rather than ignored.
                if (fileGV.CurrentRow.Index < 0) return;
                if (this.fileGV.Rows[this.fileGV.CurrentRow.Index].Cells["studyUid"].Value == null) return;
                string studyUid = this.fileGV.Rows[this.fileGV.CurrentRow.Index].Cells["studyUid"].Value.ToString();
                // Process.Start hands the assembled URL to the system's default handler. The
                // studyUid is escaped, while the base address comes unchanged from config.
                Process.Start(txtViewUrl.Text + "/Garmedor/Viewer/Index?%20sessionId=renvora&UserRefid=renvora&screenid=2&StudyUID=" + Uri.EscapeDataString(studyUid) + "&mode=2&UserID=renvora&sysCode=121");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "程序报错");
            }
        }

        /// <summary>
        /// 判断文件是否为dicom格式
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool IsDicom(string filename)
        {
            // Reads up to 132 bytes; a shorter file leaves the rest of the array zero, so both
            // tests below fail unless its own first bytes match.
            using (FileStream fs = File.OpenRead(filename))
            {
                byte[] head = new byte[132];
                fs.Read(head, 0, head.Length);
                // b1, b2 and b4 are bytes 0, 1 and 3. The mask leaves byte values unchanged.
                int b1 = head[0] & 0xff;
                int b2 = head[1] & 0xff;
                int b4 = head[3] & 0xff;
                //第129个字节至第132个字节表示magic word，它的值为44h，49h，43h，4dh（DICM），
                if ((head[128] == 0x44) && (head[129] == 0x49) && (head[130] == 0x43) && (head[131] == 0x4d))
                {
                    // Standard case: the four bytes at offset 128 spell "DICM".
                    return true;
                }
                else if ((b1 == 0x08 || b1 == 0x02) && b2 == 0x00 && b4 == 0x00)
                {
                    // Fallback for files without that marker: a file starting 08 00 05 00 passes
                    // with b1 8, b2 0 and b4 0, while an empty file (all zeros) fails.
                    return true;
                }
                else
                    return false;
            }
        }
        /// <summary>
        /// 影像文件入库请求
        /// </summary>
        /// <param name="telemedicineId"></param>
        /// <param name="accessToken"></param>
        /// <param name="sopInstanceUid"></param>
        /// <param name="studyUid"></param>
        /// <param name="studyDate"></param>
        /// <param name="studyTime"></param>
        /// <param name="accessionNumber"></param>
        /// <param name="modality"></param>
        /// <returns></returns>
        public string DraveFenUploadAdd(string telemedicineId, string accessToken,
            string sopInstanceUid, string studyUid, string studyDate, string studyTime, string accessionNumber, string modality)
        {
            // Builds the JSON by string concatenation, with each value placed between quotes
            // exactly as given.
            char[] charsToTrim = { ',' };
            string retStr = "{";
            try
            {
                retStr += "\"action\":\"DraveFenUploadAdd\",";
                retStr += "\"header\"" + ":" + "{";
                retStr += "\"requestId\":\"1\",";
                // Header values are fixed text, identical to those in DraveFenUploadQuery; only
                // accessToken varies.
                retStr += "\"timeStamp\":\"18187373372723\",";
                retStr += "\"accessToken\":\"" + accessToken + "\",";
                retStr += "\"appCode\":\"app_01\",";
                retStr += "\"appSecretKey\":\"1\"";
                retStr += "},";
                retStr += "\"body\"" + ":" + "{";
                retStr += "\"telemedicineId\":\"" + telemedicineId + "\",";
                retStr += "\"sopInstanceUid\":\"" + sopInstanceUid + "\",";
                retStr += "\"studyUid\":\"" + studyUid + "\",";
                retStr += "\"studyDate\":\"" + studyDate + "\",";
                retStr += "\"studyTime\":\"" + studyTime + "\",";
                retStr += "\"accessionNumber\":\"" + accessionNumber + "\",";
                retStr += "\"modality\":\"" + modality + "\",";
                // imgType comes from the isXG field rather than a parameter, so it reflects the
                // mode button chosen at start-up.
                retStr += "\"imgType\":\"" + isXG + "\"";
                retStr += "}";
                retStr = retStr.TrimEnd(charsToTrim);
                retStr += "}";
                retStr = retStr.TrimEnd(charsToTrim);

            }
            catch (Exception ex)
            {
                // Only string concatenation runs inside this try; the partly built string would be
                // returned if it failed.
                MessageBox.Show(ex.Message);
            }
            return retStr;
        }

        /// <summary>
        /// 影像文件查询请求
        /// </summary>
        /// <param name="telemedicineId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public string DraveFenUploadQuery(string telemedicineId, string accessToken)
        {
            // Same header as DraveFenUploadAdd, with a body holding only telemedicineId;
            // GetAllFiles posts it with action "query".
            char[] charsToTrim = { ',' };
            string retStr = "{";
            try
            {
                retStr += "\"action\":\"DraveFenUploadQuery\",";
                retStr += "\"header\"" + ":" + "{";
                retStr += "\"requestId\":\"1\",";
                retStr += "\"timeStamp\":\"18187373372723\",";
                retStr += "\"accessToken\":\"" + accessToken + "\",";
                retStr += "\"appCode\":\"app_01\",";
                retStr += "\"appSecretKey\":\"1\"";
                retStr += "},";
                retStr += "\"body\""+":"+"{";
                retStr += "\"telemedicineId\":\"" + telemedicineId + "\"";
                retStr += "}";
                retStr = retStr.TrimEnd(charsToTrim);
                retStr += "}";
                retStr = retStr.TrimEnd(charsToTrim);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return retStr;
        }

        /// <summary>
        /// 调用服务
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="jsonParas"></param>
        /// <param name="strAction"></param>
        /// <returns></returns>
        public string PostPTCService(string Url, string jsonParas, string strAction)
        {

            #region **** 接口返回标志位
            // Returns "1" on a transport failure; otherwise the header's resultCode text, or empty
            // when the reply has no "header" object.
            string strReturn = string.Empty;
            #endregion
            // An invalid or null address throws here, outside this method's try blocks, so the
            // caller's handler reports it.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = "application/json";
            byte[] buffer = Encoding.UTF8.GetBytes(jsonParas);
            request.ContentLength = buffer.Length;
            Stream requestStream = null;
            try
            {
                requestStream = request.GetRequestStream();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // A failure to open the request stream is reported and returned as "1", the same
                // code a service error produces.
                return "1";
            }
            requestStream.Write(buffer, 0, buffer.Length);
            requestStream.Close();
            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();

            }
            catch (WebException e)
            {
                // Only a WebException is handled; its error response is closed and "1" returned.
                // Other exceptions propagate to the caller.
                response = e.Response as HttpWebResponse;
                response?.Close();

                MessageBox.Show(e.Message);
                return "1";
            }

            Stream resStream = response.GetResponseStream();
            StreamReader resSR = new StreamReader(resStream);
            string strResult = resSR.ReadToEnd();
            if (strAction == "query")
            {
                // The raw text is stored before parsing, so GetAllFiles can filter on it even if
                // the parsing below throws.
                this.uploadQueryResult = strResult;
            }
            resSR.Close();
            // JObject.Parse throws on a reply that is not a JSON object; the exception reaches the
            // caller.
            if (JObject.Parse(strResult) != null)
                if (JObject.Parse(strResult).ContainsKey("header"))
                    if (JObject.Parse(strResult)["header"] != null)
                    {
                        JObject headJson = (JObject)JObject.Parse(strResult)["header"];
                        //处理后台反馈结果
                        if (headJson["resultCode"].ToString() == "1")
                        {
                            MessageBox.Show(headJson["errorInfo"].ToString(), headJson["resultDesc"].ToString());
                        }
                        strReturn = headJson["resultCode"].ToString();
                    }
            return strReturn;
        }

        /// <summary>
        /// 上传成功后设置背景色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileGV_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            // Colours rows whose state is finished green; the style is never reset, so a row stays
            // green once marked.
            DataGridViewRow row = this.fileGV.Rows[e.RowIndex];
            try {
                if (row.Cells["fileUploadState"].Value != null)
                {
                    if (row.Cells["fileUploadState"].Value.ToString() == "上传完成")
                    {
                        fileGV.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.LightGreen;
                    }
                }
            }
            catch(Exception ex) { MessageBox.Show(ex.Message); }

        }

        /// <summary>
        /// 新冠会诊影像上传
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btXG_Click(object sender, EventArgs e)
        {
            // Choosing this mode sets isXG to "1", which adds the AI step in BtUpload_Click and
            // sends imgType "1".
            this.pnEnter.Visible = false;
            isXG = "1";
        }
        /// <summary>
        /// 普通会诊影像上传
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btPT_Click(object sender, EventArgs e)
        {
            // Leaves isXG at "0", so uploads skip the AI step.
            this.pnEnter.Visible = false;
        }
        /// <summary>
        /// Handling the grid's DataError event, even with an empty body, stops the DataGridView
        /// from showing its default error dialog.
        /// </summary>
        private void fileGV_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {

        }


        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components stays null because InitializeComponent never assigns it, so only
            // base.Dispose runs here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HttpUploadClientForm));
            this.btUpload = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblSize = new System.Windows.Forms.Label();
            this.lblState = new System.Windows.Forms.Label();
            this.lblSpeed = new System.Windows.Forms.Label();
            this.lblTime = new System.Windows.Forms.Label();
            this.btSelectFiles = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.fileGV = new System.Windows.Forms.DataGridView();
            this.fileID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fileName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fileUploadState = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.studyUid = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label1 = new System.Windows.Forms.Label();
            this.finishCountsTXT = new System.Windows.Forms.Label();
            this.txtUploadServerAddress = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtViewUrl = new System.Windows.Forms.TextBox();
            this.chbIsWebClient = new System.Windows.Forms.CheckBox();
            this.pnEnter = new System.Windows.Forms.Panel();
            this.btPT = new System.Windows.Forms.Button();
            this.btXG = new System.Windows.Forms.Button();
            this.skinEngine1 = new Sunisoft.IrisSkin.SkinEngine(((System.ComponentModel.Component)(this)));
            ((System.ComponentModel.ISupportInitialize)(this.fileGV)).BeginInit();
            this.pnEnter.SuspendLayout();
            this.SuspendLayout();
            // 
            // btUpload
            // 
            this.btUpload.BackColor = System.Drawing.SystemColors.Control;
            this.btUpload.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btUpload.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btUpload.ForeColor = System.Drawing.Color.Black;
            this.btUpload.Location = new System.Drawing.Point(617, 273);
            this.btUpload.Name = "btUpload";
            this.btUpload.Size = new System.Drawing.Size(99, 30);
            this.btUpload.TabIndex = 9;
            this.btUpload.Text = "上传";
            this.btUpload.UseVisualStyleBackColor = false;
            this.btUpload.Click += new System.EventHandler(this.BtUpload_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(223, 15);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(493, 23);
            this.progressBar1.TabIndex = 8;
            this.progressBar1.Visible = false;
            // 
            // lblSize
            // 
            this.lblSize.AutoSize = true;
            this.lblSize.Location = new System.Drawing.Point(683, 20);
            this.lblSize.Name = "lblSize";
            this.lblSize.Size = new System.Drawing.Size(15, 15);
            this.lblSize.TabIndex = 7;
            this.lblSize.Text = " ";
            // 
            // lblState
            // 
            this.lblState.AutoSize = true;
            this.lblState.Location = new System.Drawing.Point(546, 20);
            this.lblState.Name = "lblState";
            this.lblState.Size = new System.Drawing.Size(15, 15);
            this.lblState.TabIndex = 4;
            this.lblState.Text = " ";
            // 
            // lblSpeed
            // 
            this.lblSpeed.AutoSize = true;
            this.lblSpeed.Location = new System.Drawing.Point(335, 20);
            this.lblSpeed.Name = "lblSpeed";
            this.lblSpeed.Size = new System.Drawing.Size(15, 15);
            this.lblSpeed.TabIndex = 5;
            this.lblSpeed.Text = " ";
            // 
            // lblTime
            // 
            this.lblTime.AutoSize = true;
            this.lblTime.Location = new System.Drawing.Point(220, 20);
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(15, 15);
            this.lblTime.TabIndex = 6;
            this.lblTime.Text = " ";
            // 
            // btSelectFiles
            // 
            this.btSelectFiles.BackColor = System.Drawing.SystemColors.Control;
            this.btSelectFiles.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btSelectFiles.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSelectFiles.ForeColor = System.Drawing.Color.Black;
            this.btSelectFiles.Location = new System.Drawing.Point(515, 274);
            this.btSelectFiles.Name = "btSelectFiles";
            this.btSelectFiles.Size = new System.Drawing.Size(96, 30);
            this.btSelectFiles.TabIndex = 10;
            this.btSelectFiles.Text = "选择文件";
            this.btSelectFiles.UseVisualStyleBackColor = false;
            this.btSelectFiles.Click += new System.EventHandler(this.BtSelectFiles_Click);
            // 
            // fileGV
            // 
            this.fileGV.BackgroundColor = System.Drawing.SystemColors.Control;
            this.fileGV.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.fileGV.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.fileID,
            this.fileName,
            this.fileUploadState,
            this.studyUid});
            this.fileGV.Location = new System.Drawing.Point(1, 55);
            this.fileGV.Name = "fileGV";
            this.fileGV.RowTemplate.Height = 27;
            this.fileGV.Size = new System.Drawing.Size(715, 212);
            this.fileGV.TabIndex = 12;
            this.fileGV.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.FileGV_CellDoubleClick);
            this.fileGV.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.fileGV_DataError);
            this.fileGV.RowPrePaint += new System.Windows.Forms.DataGridViewRowPrePaintEventHandler(this.FileGV_RowPrePaint);
            // 
            // fileID
            // 
            this.fileID.DataPropertyName = "fileID";
            this.fileID.HeaderText = "序号";
            this.fileID.Name = "fileID";
            this.fileID.Width = 70;
            // 
            // fileName
            // 
            this.fileName.DataPropertyName = "fileName";
            this.fileName.HeaderText = "文件名称";
            this.fileName.Name = "fileName";
            this.fileName.Width = 500;
            // 
            // fileUploadState
            // 
            this.fileUploadState.DataPropertyName = "fileUploadState";
            this.fileUploadState.HeaderText = "上传状态";
            this.fileUploadState.Name = "fileUploadState";
            // 
            // studyUid
            // 
            this.studyUid.DataPropertyName = "studyUid";
            this.studyUid.HeaderText = "studyUid";
            this.studyUid.Name = "studyUid";
            this.studyUid.Visible = false;
            this.studyUid.Width = 400;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.label1.Font = new System.Drawing.Font("宋体", 13.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(8, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(135, 24);
            this.label1.TabIndex = 13;
            this.label1.Text = "上传状态：";
            // 
            // finishCountsTXT
            // 
            this.finishCountsTXT.AutoSize = true;
            this.finishCountsTXT.Font = new System.Drawing.Font("宋体", 13.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.finishCountsTXT.ForeColor = System.Drawing.Color.SpringGreen;
            this.finishCountsTXT.Location = new System.Drawing.Point(126, 15);
            this.finishCountsTXT.Name = "finishCountsTXT";
            this.finishCountsTXT.Size = new System.Drawing.Size(23, 24);
            this.finishCountsTXT.TabIndex = 15;
            this.finishCountsTXT.Text = " ";
            // 
            // txtUploadServerAddress
            // 
            this.txtUploadServerAddress.Location = new System.Drawing.Point(93, 277);
            this.txtUploadServerAddress.Name = "txtUploadServerAddress";
            this.txtUploadServerAddress.Size = new System.Drawing.Size(416, 25);
            this.txtUploadServerAddress.TabIndex = 16;
            this.txtUploadServerAddress.Text = "http://telemedicine.example:8903/api/Image/UploadAndStoreDicom";
            this.txtUploadServerAddress.Visible = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.SystemColors.Control;
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(9, 281);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(82, 15);
            this.label2.TabIndex = 17;
            this.label2.Text = "上传地址：";
            this.label2.Visible = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.Color.White;
            this.label3.Location = new System.Drawing.Point(12, 315);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(82, 15);
            this.label3.TabIndex = 17;
            this.label3.Text = "浏览地址：";
            this.label3.Visible = false;
            // 
            // txtViewUrl
            // 
            this.txtViewUrl.Location = new System.Drawing.Point(98, 312);
            this.txtViewUrl.Name = "txtViewUrl";
            this.txtViewUrl.Size = new System.Drawing.Size(463, 25);
            this.txtViewUrl.TabIndex = 16;
            this.txtViewUrl.Text = "http://203.0.113.10:8888";
            this.txtViewUrl.Visible = false;
            // 
            // chbIsWebClient
            // 
            this.chbIsWebClient.AutoSize = true;
            this.chbIsWebClient.Checked = true;
            this.chbIsWebClient.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbIsWebClient.Location = new System.Drawing.Point(606, 317);
            this.chbIsWebClient.Name = "chbIsWebClient";
            this.chbIsWebClient.Size = new System.Drawing.Size(161, 19);
            this.chbIsWebClient.TabIndex = 18;
            this.chbIsWebClient.Text = "WebClient方式上传";
            this.chbIsWebClient.UseVisualStyleBackColor = true;
            this.chbIsWebClient.Visible = false;
            // 
            // pnEnter
            // 
            this.pnEnter.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnEnter.BackgroundImage")));
            this.pnEnter.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pnEnter.Controls.Add(this.btPT);
            this.pnEnter.Controls.Add(this.btXG);
            this.pnEnter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnEnter.Location = new System.Drawing.Point(0, 0);
            this.pnEnter.Name = "pnEnter";
            this.pnEnter.Size = new System.Drawing.Size(722, 313);
            this.pnEnter.TabIndex = 19;
            // 
            // btPT
            // 
            this.btPT.Font = new System.Drawing.Font("微软雅黑", 19.8F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btPT.Location = new System.Drawing.Point(25, 170);
            this.btPT.Name = "btPT";
            this.btPT.Size = new System.Drawing.Size(461, 79);
            this.btPT.TabIndex = 3;
            this.btPT.Text = "普通会诊影像上传";
            this.btPT.UseVisualStyleBackColor = true;
            this.btPT.Click += new System.EventHandler(this.btPT_Click);
            // 
            // btXG
            // 
            this.btXG.Font = new System.Drawing.Font("微软雅黑", 19.8F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btXG.Location = new System.Drawing.Point(25, 63);
            this.btXG.Name = "btXG";
            this.btXG.Size = new System.Drawing.Size(461, 77);
            this.btXG.TabIndex = 4;
            this.btXG.Text = "新冠会诊影像上传";
            this.btXG.UseVisualStyleBackColor = true;
            this.btXG.Click += new System.EventHandler(this.btXG_Click);
            // 
            // skinEngine1
            // 
            this.skinEngine1.SerialNumber = "";
            this.skinEngine1.SkinFile = null;
            // 
            // HttpUploadClientForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(722, 313);
            this.Controls.Add(this.pnEnter);
            this.Controls.Add(this.chbIsWebClient);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtViewUrl);
            this.Controls.Add(this.txtUploadServerAddress);
            this.Controls.Add(this.finishCountsTXT);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.fileGV);
            this.Controls.Add(this.btSelectFiles);
            this.Controls.Add(this.btUpload);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lblSize);
            this.Controls.Add(this.lblState);
            this.Controls.Add(this.lblSpeed);
            this.Controls.Add(this.lblTime);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HttpUploadClientForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "影像文件上传";
            this.Load += new System.EventHandler(this.HttpUploadClientForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.fileGV)).EndInit();
            this.pnEnter.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        /// <summary>
        /// Never assigned in this form, so Dispose skips it.
        /// </summary>
        private IContainer components = null;
    }
}
