// The host's part, as the CAD host does it: finds the add-in class marked [AddIn], constructs it with
// its IntPtr constructor and calls Run, then reads key-ins from standard input and calls the handler
// that the add-in's key-in table (commands.xml) names, passing the rest of the line.
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using Bentley.MstnPlatformNET;

internal static class HostProgram
{
    [STAThread]
    private static int Main()
    {
        Assembly addin = Assembly.Load("NorreNex");
        Type[] types;
        try
        {
            types = addin.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            // Under Mono the types that derive from WPF's don't load; the add-in class does.
            types = ex.Types;
        }
        Type type = types.First(t => t != null && t.GetCustomAttribute<AddInAttribute>() != null);
        object instance = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero }, null);
        try
        {
            type.GetMethod("Run", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(instance, new object[] { new string[0] });
        }
        catch (TargetInvocationException ex)
        {
            // Under Mono the WPF login window can't be shown, so Run stops there.
            Console.WriteLine("Run stopped: " + ex.InnerException.Message);
        }

        XmlDocument table = new XmlDocument();
        table.Load(addin.GetManifestResourceStream("NorreNex.commands.xml"));
        var handlers = table.GetElementsByTagName("KeyinHandler").Cast<XmlElement>()
            .OrderByDescending(h => h.GetAttribute("Keyin").Length).ToList();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            XmlElement handler = handlers.FirstOrDefault(h => line.StartsWith(h.GetAttribute("Keyin"), StringComparison.OrdinalIgnoreCase));
            if (handler == null)
            {
                Console.WriteLine("unknown key-in: " + line);
                continue;
            }
            string function = handler.GetAttribute("Function");
            int dot = function.LastIndexOf('.');
            MethodInfo method = addin.GetType(function.Substring(0, dot)).GetMethod(function.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public);
            try
            {
                method.Invoke(null, new object[] { line.Substring(handler.GetAttribute("Keyin").Length).Trim() });
                Console.WriteLine("done: " + handler.GetAttribute("Keyin"));
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine("failed: " + handler.GetAttribute("Keyin") + ": " + ex.InnerException.Message);
            }
        }
        return 0;
    }
}
