/*
 * Holds one document's editor state and the pipeline that turns it into a DLL. DealCurrentFileType
 * runs the subclass's ReadData, CompileCode and GetExpand in that order. It then compiles the
 * returned VB source in memory with Roslyn and stores both the source and the DLL bytes in DbData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Business.RunItemBase;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using Velririx.EDS.ExcelAddIn.DataCache;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
	/// <summary>
	/// 文档编辑器: 文档的信息、数据及编译管理
	/// </summary>
	public abstract class EditorInterface
	{
		public string PCNo { get; set; }
		public string DesignPCNo { get; set; }
		public string BranchName { get; set; }
		public string Designer { get; set; }
		public string DrawingNo { get; set; }
		public int? IsChildPartNo { get; set; }
		public Dictionary<string, object> AllCacheReadedData { get; set; }
		public List<EpdRangeInfoDto> RangeConfigInfo { get; set; }
		public FileTypeFlag FileType { get; set; }
		public string DocumentType { get; set; }
		public CollectRefInfo CollectRefInfo { get; set; }
		public CompilerMangaerBase CompileManager { get; set; }

		/// <summary>
		/// 保存到数据库的属性: 内部参数
		/// </summary>
		public List<string> GetDbPropertyList()
		{
			// Names come from every cached range whose config find-name is Internal. A range with
			// no cached data adds nothing.
			return this.RangeConfigInfo.Where(o => o.RangeFullInfo.FindName == "Internal")
				.SelectMany(o => CommonDataCache.Instance().TryGetRealData<ParameterEntity>(o.RangeFullInfo.Name) ?? new List<ParameterEntity>())
				.Select(o => o.PropertyName).ToList();
		}
	}

	/// <summary>
	/// 收集文档的引用信息
	/// </summary>
	public class CollectRefInfo
	{
		public CollectRefInfo()
		{
		}

		public CollectRefInfo(EditorInterface editor)
		{
			this.Editor = editor;
		}

		protected EditorInterface Editor { get; set; }
	}

	/// <summary>
	/// 编译管理: 读数据, 生成代码, 编译成DLL
	/// </summary>
	public abstract class CompilerMangaerBase
	{
		protected CompilerMangaerBase(EditorInterface data)
		{
			this.CompileData = data;
		}

		public EditorInterface CompileData { get; private set; }
		public FileTypeFlag CurrentFileType { get; set; }
		public string CurrentDocumentType { get; set; }
		public bool IsBlock { get; set; }
		public int Expand { get; set; }
		public EpdDllInfoDto DbData { get; private set; }

		protected abstract void ReadData();

		protected abstract string CompileCode();

		protected abstract void GetExpand();

		public void DealCurrentFileType()
		{
			this.ReadData();
			string code = this.CompileCode();
			this.GetExpand();
			// DbData is assigned only after every step has succeeded, so a compile error throws
			// before it changes.
			this.DbData = new EpdDllInfoDto { ProgramCode = code, DllFile = this.CompileDll(code) };
		}

		private byte[] CompileDll(string code)
		{
			// Only the assemblies of object, Uri and CRunItemBase are referenced, together with
			// the embedded VB runtime, so the generated code is limited to types from these.
			var references = new[] { typeof(object), typeof(Uri), typeof(CRunItemBase) }.Select(o => MetadataReference.CreateFromFile(o.Assembly.Location));
			// The assembly is named after the file type, and embedVbCoreRuntime compiles the VB
			// core runtime into the DLL itself.
			var compilation = VisualBasicCompilation.Create(this.CurrentFileType.ToString(), new[] { VisualBasicSyntaxTree.ParseText(code) }, references,
				new VisualBasicCompilationOptions(OutputKind.DynamicallyLinkedLibrary, embedVbCoreRuntime: true));
			using (var stream = new MemoryStream())
			{
				var result = compilation.Emit(stream);
				if (!result.Success)
				{
					// Only error diagnostics go into the message, one per line, so warnings never
					// stop the compile.
					throw new Exception(string.Join(Environment.NewLine, result.Diagnostics.Where(o => o.Severity == DiagnosticSeverity.Error)));
				}
				return stream.ToArray();
			}
		}
	}
}
