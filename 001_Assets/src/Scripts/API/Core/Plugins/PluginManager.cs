/*
 * At Start, loads a plugin assembly from saves/plugin.dll if that file exists, creates the first
 * class in it that implements IPlugin, and calls its OnLoad and then its OnEnable. A load failure
 * is reported as a short message on the GUI text log. An exception from OnLoad or OnEnable is
 * written there with its stack trace, one line per trace line. The created plugin and its assembly
 * stay in fields.
 */
using System;
using System.Reflection;
using System.IO;
using Timber_and_Stone.API;
using Timber_and_Stone.API.Event;

class PluginManager : AManager<PluginManager>, IEventListener
{
    Assembly assembly;
    IPlugin plugin;

    public PluginManager()
    {

    }

    void Start()
    {
        if (File.Exists("./saves/plugin.dll"))
        {
            IPlugin p = LoadPlugin("./saves/plugin.dll");
            if (p != null)
            {
                plugin = p;
                try
                {
                    plugin.OnLoad();
                    // OnEnable is skipped when OnLoad throws.
                    plugin.OnEnable();
                }
                catch (Exception ex)
                {
                    AManager<GUIManager>.getInstance().AddTextLine(ex.Message);
                    foreach (string s in ex.StackTrace.Split(new char[] { '\n' }))
                        AManager<GUIManager>.getInstance().AddTextLine(s);
                }
            }
        }
    }

    IPlugin LoadPlugin(string file)
    {
        if (File.Exists(file))
        {
            try
            {
                assembly = Assembly.Load(File.ReadAllBytes(file));
                foreach (Type t in assembly.GetTypes())
                    if (typeof(IPlugin).IsAssignableFrom(t) && t.IsClass)
                        return (IPlugin)Activator.CreateInstance(t);
            }
            catch (Exception ex)
            {
                AManager<GUIManager>.getInstance().AddTextLine("Could not load mod: '" + file + "'");
                AManager<GUIManager>.getInstance().AddTextLine("  " + ex.Message);
            }
        }
        return null;
    }
}
