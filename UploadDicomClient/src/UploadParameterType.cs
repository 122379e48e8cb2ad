/*
 * Holds the settings for one HttpWebRequest upload: the target URL, the file stream with its form
 * field and file names, extra form fields, and the text encoding, which defaults to UTF-8.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UploadDicomClient
{
    /// <summary>
    /// HttpWebRequest上传参数
    /// </summary>
    public class UploadParameterType
    {
        public string Url { get; set; }

        public Stream UploadStream { get; set; }

        /// <summary>
        /// 文件的表单字段名，与WebClient.UploadFile相同
        /// </summary>
        public string FileNameKey { get; set; } = "file";

        public string FileNameValue { get; set; }

        public IDictionary<string, string> PostParameters { get; set; }

        public Encoding Encoding { get; set; } = Encoding.UTF8;
    }
}
