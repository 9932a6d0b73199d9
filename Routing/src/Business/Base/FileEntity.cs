/*
 * Reads document entities out of CommonDataCache by range configuration, and writes or reloads
 * serializable objects in files with BinaryFormatter. A missing cache entry is treated as an empty
 * list. GetRangeConfigByFindName is the exception, since it returns null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.ExcelAddIn.DataCache;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
	/// <summary>
	/// 文档: 由区域配置从缓存中读出实体
	/// </summary>
	[Serializable]
	public class FileEntity
	{
		public List<EpdRangeInfoDto> ConfigList { get; set; }

		/// <summary>
		/// 查找名为findName的区域配置, 没有时为null
		/// </summary>
		public List<EpdRangeInfoDto> GetRangeConfigByFindName(string findName)
		{
			var configs = this.ConfigList.Where(o => o.RangeFullInfo.FindName == findName).ToList();
			// Returns null, not an empty list, when nothing matches; GetEntityListFromCache below
			// accepts that null as having no configs.
			return configs.Count > 0 ? configs : null;
		}

		public List<T> GetEntityListFromCache<T>(List<EpdRangeInfoDto> configs)
		{
			return (configs ?? new List<EpdRangeInfoDto>())
				.SelectMany(o => CommonDataCache.Instance().TryGetRealData<T>(o.RangeFullInfo.Name) ?? new List<T>()).ToList();
		}

		/// <summary>
		/// 区域中在rowRange行内的实体
		/// </summary>
		public static List<T> GetEntityListFromCache<T>(EpdRangeInfoDto config, Point rowRange) where T : EntityBase
		{
			return (CommonDataCache.Instance().TryGetRealData<T>(config.RangeFullInfo.Name) ?? new List<T>())
				.Where(o => o.RowRange.X >= rowRange.X && o.RowRange.Y <= rowRange.Y).ToList();
		}
	}

	public class DataReaderBase<T>
	{
		public DataReaderBase(EpdRangeInfoDto configRangeInfo)
		{
			this.ConfigRangeInfo = configRangeInfo;
		}

		public EpdRangeInfoDto ConfigRangeInfo { get; private set; }
	}

	public class DataReaderBaseForCondition<T> : DataReaderBase<T>
	{
		public DataReaderBaseForCondition(EpdRangeInfoDto configRangeInfo)
			: base(configRangeInfo)
		{
		}
	}

	/// <summary>
	/// 把[Serializable]的对象存到文件及从文件读回; 读回时只建本程序集的实体、基本类型、Point及泛型集合
	/// </summary>
	public static class ReaderHelper
	{
		private sealed class EntityBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Because throwOnError is true, a type that cannot be loaded fails here, before
				// the check runs.
				var type = Type.GetType(typeName + ", " + assemblyName, true);
				if (!IsEntityType(type))
				{
					throw new SerializationException("Type not allowed in a data file: " + type.FullName);
				}
				return type;
			}

			private static bool IsEntityType(Type type)
			{
				if (type.IsArray)
				{
					return IsEntityType(type.GetElementType());
				}
				if (type.IsGenericType)
				{
					// A generic type passes only if it comes from System.Collections.Generic and
					// every type argument passes too, for example List<string> or
					// Dictionary<string, Point>.
					return type.Namespace == "System.Collections.Generic" && type.GetGenericArguments().All(IsEntityType);
				}
				// Otherwise the type must be primitive, an enum, string, decimal, DateTime or
				// Point, or be declared in this assembly; any other type stops deserialization.
				return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
					|| type == typeof(Point) || type.Assembly == typeof(ReaderHelper).Assembly;
			}
		}

		public static void Serialize(string filename, object data)
		{
			using (var stream = File.Create(filename))
			{
				new BinaryFormatter().Serialize(stream, data);
			}
		}

		public static T Deserialize<T>(string filename)
		{
			using (var stream = File.OpenRead(filename))
			{
				return (T)new BinaryFormatter { Binder = new EntityBinder() }.Deserialize(stream);
			}
		}
	}
}
