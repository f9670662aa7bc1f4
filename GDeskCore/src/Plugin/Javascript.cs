/*
 * Builds V8 extension source: a global object, kept if it already exists, whose methods each pass
 * their arguments on to the native function of the same name.
 */
using System.Text;

namespace G.DeskCore.Plugin
{
    /// <summary>
    /// The extension script: one global object with a function per native name.
    /// </summary>
    public class Javascript
    {
        private readonly string _name;
        private readonly string[] _functions;

        public Javascript(string name, params string[] functions)
        {
            _name = name;
            _functions = functions;
        }

        public string Create()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("var {0}; if (!{0}) {0} = {{}}; (function () {{ ", _name);
            foreach (var f in _functions)
            {
                // For ldc and getDeviceInfo this gives ldc.getDeviceInfo, which calls the declared
                // native getDeviceInfo with the page's own arguments.
                sb.AppendFormat("{0}.{1} = function () {{ native function {1}(); return {1}.apply(this, arguments); }}; ", _name, f);
            }
            sb.Append("})();");
            return sb.ToString();
        }
    }
}
