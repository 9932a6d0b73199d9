// Stand-in for the EGI platform server and its client (Velririx.EDS.Services.PlatformClient), which cannot be had here.
// It keeps the platform's tables as JSON files in DataFolder, answers from what they hold and keeps what it is sent:
// ranges.json (range layouts by "fileType_language"), users.json (users by session id), checkouts.json (user code by document),
// drawings.json (by drawing no.), projects.json (project PCNs by PC no.), documents.json (saved documents) and dlls.json (saved DLL infos).
// A document is named "PCNo|DrawingNumber|FileType|DocumentType|ChildCop|IsChildPartNo".
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using Jalnovik.EGI.PlatformService.Contract;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Velririx.EDS.Services.PlatformClient
{
    public class DBServiceClient
    {
        public static readonly DBServiceClient Instance = new DBServiceClient();

        public string DataFolder { get; set; }

        public IPlatformService EGIPlatformService
        {
            get { return new PlatformService(this.DataFolder); }
        }
    }

    internal class PlatformService : IPlatformService
    {
        private readonly string folder;
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        public PlatformService(string folder)
        {
            this.folder = folder;
        }

        public List<EpdRangeInfoDto> GetAllRangeInfo(int fileType, string language)
        {
            return this.Find<List<EpdRangeInfoDto>>("ranges", fileType + "_" + language);
        }

        public ExcelFileInfo GetExcelFileInfo(string pcNo, string drawingNumber, int fileType, string documentType, string childCop, int isChildPartNo)
        {
            return this.Find<ExcelFileInfo>("documents", string.Join("|", pcNo, drawingNumber, fileType, documentType, childCop, isChildPartNo));
        }

        public void SaveExceInfo(ExcelFileInfo excelInfo)
        {
            var documents = this.Load<Dictionary<string, ExcelFileInfo>>("documents");
            documents[string.Join("|", excelInfo.PCNo, excelInfo.DrawingNumber, excelInfo.FileType, excelInfo.DocumentType, excelInfo.ChildCop, excelInfo.IsChildPartNo)] = excelInfo;
            this.Save("documents", documents);
        }

        public EpdUserDto GetLoginUserBySessionId(string sessionId)
        {
            return this.Find<EpdUserDto>("users", sessionId);
        }

        public string IsCheckOutMsg(string pcNo, string drawingNumber, int fileType, string documentType, int isChildPartNo, string childCop, string userCode)
        {
            string holder = this.Find<string>("checkouts", string.Join("|", pcNo, drawingNumber, fileType, documentType, childCop, isChildPartNo));
            return holder == userCode ? null : string.Format("{0} is not checked out by {1}", drawingNumber, userCode);
        }

        public EdsDrawingVersionDto GetDrawingInfo(string drawingNumber)
        {
            return this.Find<EdsDrawingVersionDto>("drawings", drawingNumber);
        }

        public EpdProjectPcnDto GetProjectPcnByPcNo(string pcNo)
        {
            return this.Find<EpdProjectPcnDto>("projects", pcNo);
        }

        public void SaveDllInfo(EpdDllInfoDto dllInfo)
        {
            var dlls = this.Load<List<EpdDllInfoDto>>("dlls");
            dlls.Add(dllInfo);
            this.Save("dlls", dlls);
        }

        private T Find<T>(string table, string key)
        {
            T value;
            this.Load<Dictionary<string, T>>(table).TryGetValue(key, out value);
            return value;
        }

        private T Load<T>(string table) where T : new()
        {
            string file = Path.Combine(this.folder, table + ".json");
            return File.Exists(file) ? this.serializer.Deserialize<T>(File.ReadAllText(file)) : new T();
        }

        private void Save(string table, object data)
        {
            File.WriteAllText(Path.Combine(this.folder, table + ".json"), this.serializer.Serialize(data));
        }
    }
}
