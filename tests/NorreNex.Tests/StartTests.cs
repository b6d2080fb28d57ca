/*
 * Checks the add-in's embedded command table against its code. Each keyword under KeyinTable,
 * prefixed with "NorreNex ", must have exactly one KeyinHandler entry, and the reverse must also
 * hold. Each handler's Function must resolve by reflection to a public static method that takes a
 * single string.
 */
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace NorreNex.Tests
{
    public class StartTests
    {
        [Fact]
        public void EveryKeyinNamesAPublicStaticCommandHandlerTakingTheRestOfTheLine()
        {
            Assembly addin = typeof(CommandManager).Assembly;
            XDocument table = XDocument.Load(addin.GetManifestResourceStream("NorreNex.commands.xml"));
            // Queries are qualified with the root's namespace, so elements in the table's declared
            // default namespace are found.
            XNamespace ns = table.Root.Name.Namespace;
            // Only direct Keyword children are read, so CommandWord "WorkspaceList" becomes
            // "NorreNex WorkspaceList".
            var words = table.Descendants(ns + "KeyinTable").Elements(ns + "Keyword").Select(k => "NorreNex " + (string)k.Attribute("CommandWord")).ToList();
            // ToDictionary throws on a repeated Keyin, so a duplicate handler fails the test.
            var handlers = table.Descendants(ns + "KeyinHandler").ToDictionary(h => (string)h.Attribute("Keyin"), h => (string)h.Attribute("Function"));

            Assert.Contains("NorreNex WorkspaceList", words);
            // Both sides are sorted, so order is ignored but count and spelling must match.
            Assert.Equal(words.OrderBy(w => w), handlers.Keys.OrderBy(k => k));
            foreach (string function in handlers.Values)
            {
                // Splits at the last dot, so "A.B.Run" gives type "A.B" and method "Run";
                // GetType(..., true) throws when the type is missing.
                int dot = function.LastIndexOf('.');
                MethodInfo method = addin.GetType(function.Substring(0, dot), true)
                    .GetMethod(function.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
                Assert.True(method != null, function);
            }
        }
    }
}
