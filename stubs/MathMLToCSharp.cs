// Stand-in for the MathMLToCSharp library, which no package registry serves: Parser.Parse reads a MathML
// formula, and Visit writes its tokens (mi, mn, mo) into the code and its identifiers (mi) into BuildContext.Vars.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace MathMLToCSharp
{
    public interface IBuildable
    {
        void Visit(StringBuilder sb, BuildContext bc);
    }

    public class BuildContext
    {
        public BuildContext()
        {
            this.Vars = new List<string>();
        }

        public List<string> Vars { get; private set; }
    }

    public static class Parser
    {
        public static Entities.Math Parse(XElement element)
        {
            return new Entities.Math(element);
        }
    }
}

namespace MathMLToCSharp.Entities
{
    public class Math : IBuildable
    {
        private readonly XElement element;

        public Math(XElement element)
        {
            this.element = element;
        }

        public void Visit(StringBuilder sb, BuildContext bc)
        {
            foreach (var token in this.element.Descendants().Where(o => o.Name.LocalName == "mi" || o.Name.LocalName == "mn" || o.Name.LocalName == "mo"))
            {
                string text = token.Value.Trim();
                sb.Append(text);
                if (token.Name.LocalName == "mi" && !bc.Vars.Contains(text))
                {
                    bc.Vars.Add(text);
                }
            }
        }
    }
}
