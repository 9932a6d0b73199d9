/*
 * Shared helpers for the compile service. ExpressionTokenizer splits expressions with one regex,
 * and SerializationHelper wraps JavaScriptSerializer with no length cap. ObjectUtil copies
 * properties by reflection, and Session holds the process-wide session id that Program sets once
 * at start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Jalnovik.EDS.ExcelAddIn.Core.Const;

namespace Jalnovik.EDS.ExcelAddIn.Core.Const
{
    /// <summary>
    /// 表达式中单词的类型
    /// </summary>
    public enum TokenType
    {
        String,
        Number,
        Function,
        Variable,
        Operator
    }
}

namespace Jalnovik.EDS.ExcelAddIn.Core.Utils
{
    /// <summary>
    /// 把表达式分成单词: "文字", 数, 函数名(其后为括号), 变量名, 其他的单个字符为运算符
    /// </summary>
    public class ExpressionTokenizer
    {
        /// <summary>
        /// Alternatives are tried left to right. A quoted string wins over anything inside it, and
        /// a name followed by optional spaces and an opening parenthesis is taken as a Function
        /// before the Variable branch can match it. Any other single non-space character becomes an
        /// Operator. For max(a1 + 2.5) the tokens are Function max, Operator (, Variable a1,
        /// Operator +, Number 2.5, Operator ).
        /// </summary>
        private static readonly Regex TokenRegex = new Regex(@"(?<String>""[^""]*"")|(?<Number>\d+(\.\d+)?)|(?<Function>[\p{L}_][\p{L}\d_.]*(?=\s*\())|(?<Variable>[\p{L}_][\p{L}\d_.]*)|(?<Operator>\S)");

        public List<KeyValuePair<TokenType, string>> Parser(string expression)
        {
            // The token type is the first enum member whose named group succeeded, so the group
            // names in the regex must equal the enum member names exactly.
            var types = Enum.GetValues(typeof(TokenType)).Cast<TokenType>().ToList();
            return TokenRegex.Matches(expression).Cast<Match>()
                .Select(m => new KeyValuePair<TokenType, string>(types.First(t => m.Groups[t.ToString()].Success), m.Value)).ToList();
        }
    }

    public static class SerializationHelper
    {
        private static JavaScriptSerializer NewSerializer()
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        }

        public static T DeserializeJson<T>(string json)
        {
            return NewSerializer().Deserialize<T>(json);
        }

        public static byte[] SerializeToJsonBuf(this object data)
        {
            return Encoding.UTF8.GetBytes(NewSerializer().Serialize(data));
        }

        public static T DeserializeBufToJsonObj<T>(this byte[] buffer)
        {
            // A null buffer gives default(T) instead of throwing.
            return buffer == null ? default(T) : DeserializeJson<T>(Encoding.UTF8.GetString(buffer));
        }
    }

    public static class ObjectUtil
    {
        /// <summary>
        /// 把source的各属性复制到target
        /// </summary>
        public static void CloneEntity<T>(T source, T target)
        {
            // Properties are taken from the static type T. Only those with both getter and setter
            // are copied, and each value is assigned as it is, so reference-type values end up
            // shared by source and target.
            foreach (var property in typeof(T).GetProperties().Where(o => o.CanRead && o.CanWrite))
            {
                property.SetValue(target, property.GetValue(source, null), null);
            }
        }
    }
}

namespace Jalnovik.EDS.ExcelAddIn.Core.RestClientPoxy
{
    /// <summary>
    /// 服务自己的登录会话
    /// </summary>
    public static class Session
    {
        public static string SessionId { get; set; }
    }
}

namespace Jalnovik.EGI.PlatformService.Contract.Dto
{
    public class EpdMathFormula
    {
        public int Id { get; set; }
        public string MathMl { get; set; }
    }
}
