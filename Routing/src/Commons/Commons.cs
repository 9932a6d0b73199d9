/*
 * Holds shared add-in state and helpers: the current document's shared parameters and range
 * configuration in the single FileData.Instance, a fixed table of message texts looked up by key,
 * and a cache of business rows keyed by range name. Rows go into the cache as raw objects through
 * AddCache and become typed lists only when first read through TryGetRealData. The converted list
 * then replaces the raw entry.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Commons
{
	/// <summary>
	/// 文档类型
	/// </summary>
	public enum FileTypeFlag
	{
		Routing = 1
	}

	public static class CommonHelper
	{
		/// <summary>
		/// 由图号、部件号及后缀生成部件编号
		/// </summary>
		public static string GeneratePartNo(string drawingNo, string partNo, string suffix)
		{
			// The suffix is appended with no separator, so ("RT100", "02", "") gives "RT100-02". A
			// null argument adds nothing, because C# concatenation treats null as empty.
			return drawingNo + "-" + partNo + suffix;
		}
	}
}

namespace Jalnovik.EDS.ExcelAddIn.Commons.Data
{
	/// <summary>
	/// 当前文档的共享参数
	/// </summary>
	public class ShareParameter
	{
		public string CANo { get; set; }
		public string DocumentNo { get; set; }
		public int FileType { get; set; }
		public int? IsChildPartNo { get; set; }
		public string FactoryName { get; set; }
		public string DocumentType { get; set; }
	}
}

namespace Velririx.EDS.EPD.File.Data
{
	/// <summary>
	/// 当前文档的配置
	/// </summary>
	public class FileData
	{
		/// <summary>
		/// One instance shared by all callers; each property stays null until something assigns it.
		/// </summary>
		public static readonly FileData Instance = new FileData();

		public Dictionary<string, EpdRangeInfoDto> OriginalDocumentConfigCollections { get; set; }
		public Dictionary<string, EpdRangeInfoDto> RangeConfigInfoCollections { get; set; }
		public string CurrentEquipmentType { get; set; }
		public ShareParameter ShareParameter { get; private set; }

		public void SetShareParameter(ShareParameter shareParameter)
		{
			// The setter of ShareParameter is private, so this method is the only way to replace
			// it.
			this.ShareParameter = shareParameter;
		}
	}
}

namespace Velririx.EDS.ExcelAddIn.LanguagePackage
{
	public static class LanguageHelper
	{
		private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
		{
			{ "MBomCodeBuilder_TitleRangeEnityEmptyCheckTitleRangeDataWhetherRight", "The title range is empty: check the data of the title range." },
			{ "RoutingTableCompiler_TitleRangeCanNotEmpty", "The document no. of the title range can not be empty." }
		};

		public static string GetString(string key)
		{
			// The indexer throws KeyNotFoundException for any key not in Texts; only the two keys
			// above are present.
			return Texts[key];
		}
	}
}

namespace Velririx.EDS.ExcelAddIn.DataCache
{
	/// <summary>
	/// 业务数据缓存: 区域名 -> 该区域的行
	/// </summary>
	public class CommonDataCache
	{
		private static readonly CommonDataCache instance = new CommonDataCache();
		private readonly Dictionary<string, object> cache = new Dictionary<string, object>();
		/// <summary>
		/// MaxJsonLength is raised to int.MaxValue so that large range data is not rejected by the
		/// serializer's default length limit.
		/// </summary>
		private readonly JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

		public static CommonDataCache Instance()
		{
			return instance;
		}

		public void ClearAll()
		{
			this.cache.Clear();
		}

		public void AddCache(string key, object value)
		{
			this.cache[key] = value;
		}

		/// <summary>
		/// 取区域的行, 转成T后保存在缓存中
		/// </summary>
		public IEnumerable<T> TryGetRealData<T>(string name)
		{
			object data;
			// A name that was never added gives null, not an empty sequence.
			if (!this.cache.TryGetValue(name, out data))
			{
				return null;
			}
			// Raw rows, such as the dictionaries and lists produced by JSON deserialization, are
			// turned into List<T> by a JSON round trip that maps keys onto T's properties by name.
			// Storing the result means later reads for the same T skip the conversion.
			if (!(data is IEnumerable<T>))
			{
				data = this.serializer.Deserialize<List<T>>(this.serializer.Serialize(data));
				this.cache[name] = data;
			}
			return (IEnumerable<T>)data;
		}

		public Dictionary<string, object> GetAllCacheData()
		{
			// Returns the live dictionary itself, so changes made by the caller change the cache.
			return this.cache;
		}
	}
}
