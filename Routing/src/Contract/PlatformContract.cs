/*
 * Declares the platform service the add-in calls and the objects it exchanges. These cover range
 * layouts by file type and language, a stored document with its business data as bytes, users,
 * drawing and project equipment types, and compiled program code with its DLL. A document is
 * identified by PC no., drawing number, file type, document type, child cop and child part flag.
 */
using System;
using System.Collections.Generic;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EGI.PlatformService.Contract
{
	/// <summary>
	/// EGI平台服务
	/// </summary>
	public interface IPlatformService
	{
		List<EpdRangeInfoDto> GetAllRangeInfo(int fileType, string language);

		/// <summary>
		/// Takes childCop before isChildPartNo; IsCheckOutMsg takes the same two in the reverse
		/// order.
		/// </summary>
		ExcelFileInfo GetExcelFileInfo(string pcNo, string drawingNumber, int fileType, string documentType, string childCop, int isChildPartNo);

		void SaveExceInfo(ExcelFileInfo excelInfo);

		EpdUserDto GetLoginUserBySessionId(string sessionId);

		/// <summary>
		/// Returns a message string rather than a bool; callers must check the string itself to
		/// tell whether the document is checked out.
		/// </summary>
		string IsCheckOutMsg(string pcNo, string drawingNumber, int fileType, string documentType, int isChildPartNo, string childCop, string userCode);

		EdsDrawingVersionDto GetDrawingInfo(string drawingNumber);

		EpdProjectPcnDto GetProjectPcnByPcNo(string pcNo);

		void SaveDllInfo(EpdDllInfoDto dllInfo);
	}
}

namespace Jalnovik.EGI.PlatformService.Contract.Dto
{
	/// <summary>
	/// 单元格区域的配置
	/// </summary>
	[Serializable]
	public class EpdRangeInfoDto
	{
		public EpdRangeFullInfoDto RangeFullInfo { get; set; }
		public List<string> ColumnNameList { get; set; }
		public List<string> ColumnInfoList { get; set; }
		public string RangeCondition { get; set; }
	}

	[Serializable]
	public class EpdRangeFullInfoDto
	{
		public string Name { get; set; }
		public string FindName { get; set; }
		public int ReadOrder { get; set; }

		/// <summary>
		/// MemberwiseClone makes a shallow copy, but every field here is a string or an int, so the
		/// copy shares no mutable state with the original.
		/// </summary>
		public EpdRangeFullInfoDto Clone()
		{
			return (EpdRangeFullInfoDto)this.MemberwiseClone();
		}
	}

	/// <summary>
	/// 文档及其业务数据
	/// </summary>
	public class ExcelFileInfo
	{
		public string PCNo { get; set; }
		public string DrawingNumber { get; set; }
		public string ChildCop { get; set; }
		public int FileType { get; set; }
		public string DocumentType { get; set; }
		public int IsChildPartNo { get; set; }
		/// <summary>
		/// Nullable. The tests pass true to compile despite another user's checkout; the run class
		/// built from that compile reports IsBlock as true.
		/// </summary>
		public bool? LogicBlock { get; set; }
		public bool IsTempSave { get; set; }
		/// <summary>
		/// In the tests this holds the UTF-8 bytes of a JSON object that maps range names to their
		/// rows.
		/// </summary>
		public byte[] BusinessData { get; set; }
	}

	/// <summary>
	/// 编译结果: 程序代码及DLL
	/// </summary>
	public class EpdDllInfoDto
	{
		public string ProgramCode { get; set; }
		public byte[] DllFile { get; set; }
	}

	public class EpdUserDto
	{
		public string UserCode { get; set; }
	}

	public class EdsDrawingVersionDto
	{
		public string EquipmentType { get; set; }
	}

	public class EpdProjectPcnDto
	{
		public string EquipmentType { get; set; }
	}
}
