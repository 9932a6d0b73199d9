using System;
using System.Collections.Generic;

namespace Jalnovik.EDS.ExcelAddIn.Business.Routing
{
    /// <summary>
    /// 路由优化业务对象
    /// </summary>
    [Serializable]
    public class Optimization
    {
        /// <summary>
        /// 路由优化具体信息
        /// </summary>
        public List<OptimizationEntity> OptimizationEntityList { get; set; }

        /// <summary>
        /// 路由优化业务对象构造函数
        /// </summary>
        public Optimization()
        {
            // The list is created here so a new object never starts with a null list and entries
            // can be added at once; the public setter can still replace it, even with null.
            OptimizationEntityList = new List<OptimizationEntity>();
        }
    }

    /// <summary>
    /// 路由优化实体对象
    /// </summary>
    [Serializable]
    public class OptimizationEntity
    {
        /// <summary>
        /// 代表性物料
        /// </summary>
        public string MRPart { get; set; }

        /// <summary>
        /// 选择条件集合
        /// </summary>
        public List<CustomKeyValuePairForOptimization> Condition { get; set; }

        /// <summary>
        /// 路由优化实体对象构造函数
        /// </summary>
        public OptimizationEntity()
        {
            // Same as the list above: empty, never null, after construction.
            Condition = new List<CustomKeyValuePairForOptimization>();
            // Starts empty rather than null, unlike Key and Value below, which stay null until
            // set.
            MRPart = string.Empty;
        }
    }

    /// <summary>
    /// 自定义存储优化集合对象
    /// </summary>
    [Serializable]
    public class CustomKeyValuePairForOptimization
    {
        /// <summary>
        /// 实体类
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 属性
        /// </summary>
        public string Value { get; set; }
    }
}
