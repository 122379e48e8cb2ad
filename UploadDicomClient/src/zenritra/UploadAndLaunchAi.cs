/*
 * Posts one DICOM file to the AI service address from app settings, with the consultation id in
 * the query string, and reads the JSON reply into ApiResponse.
 */
using System;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace UploadDicomClient.zenritra
{
    /// <summary>
    /// AI服务返回结果，ret为0表示成功
    /// </summary>
    public class ApiResponse
    {
        public int ret { get; set; }

        public string msg { get; set; }
    }

    public static class UploadAndLaunchAi
    {
        /// <summary>
        /// 上传dicom文件到AI服务保存并启动该会诊的分析
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="telemedicineId"></param>
        /// <returns></returns>
        public static ApiResponse UploadDicomAi(string fileName, string telemedicineId)
        {
            try
            {
                WebClient wclient = new WebClient();
                // EscapeDataString stops characters such as '&' or spaces in the id from breaking
                // the query. A null id throws here and ends up as ret -1.
                string url = ConfigurationManager.AppSettings["AiServiceAddress"] + "?telemedicineId=" + Uri.EscapeDataString(telemedicineId);
                byte[] responseByte = wclient.UploadFile(url, fileName);
                return JsonConvert.DeserializeObject<ApiResponse>(Encoding.UTF8.GetString(responseByte));
            }
            catch (Exception e)
            {
                // Every failure is returned as ret -1 with the exception text, so callers check
                // ret instead of catching: a network error, an HTTP error status, or a reply that
                // isn't valid JSON.
                return new ApiResponse { ret = -1, msg = e.Message };
            }
        }
    }
}
