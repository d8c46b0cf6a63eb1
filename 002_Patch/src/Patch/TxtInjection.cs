/*
 * Translates English strings shown by Unity GUI labels, using a pipe-separated map file in the
 * working directory, and can swap each label style's font for one whose name contains "Arial".
 * DoInjection reloads the map at intervals and looks the text up in the exact map, then a timed
 * cache, then the regex rules. Text it cannot translate goes to AddNewStr, which asks the external
 * TranslateApp.exe for a translation and appends "text|translation" to the map file, so the next
 * reload picks it up. All state is in static fields shared by every call, with no locking.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace UintyEngineGUIPatch
{
    public class TxtInjection
    {
        /// <summary>
        /// Set on the first DoInjection call to strmap.txt in the current directory; an empty file
        /// is created if missing.
        /// </summary>
        public static string path=null;
        /// <summary>
        /// Exact source text to translation, filled from map lines whose left side has no "(?".
        /// </summary>
        private static Dictionary<string, string> DicMap = new Dictionary<string, string>();
        
        /// <summary>
        /// Regex pattern to action: "pass", "key", a template containing "key", or a literal
        /// replacement.
        /// </summary>
        private static Dictionary<string, string> RegDicMap = new Dictionary<string, string>();
        /// <summary>
        /// Per-input results, including regex outputs; entries idle for over 30 seconds are
        /// evicted.
        /// </summary>
        private static Dictionary<string, CacheItem> CacheItemMap = new Dictionary<string, CacheItem>();
        static DateTime LastClear = DateTime.Now;

        /// <summary>
        /// Compiled Regex objects per pattern, so each pattern is parsed once.
        /// </summary>
        private static Dictionary<string, Regex> RegexsMap = new Dictionary<string, Regex>();
        /// <summary>
        /// Strings already in the map or already appended, so AddNewStr writes each one at most
        /// once.
        /// </summary>
        private static List<string> NewStr = new List<string>();
        /// <summary>
        /// Starts at DateTime.MinValue, so the first call reads the map file at once.
        /// </summary>
        private static DateTime lastRead = new DateTime();
        private static Regex regChina = new Regex("([一-龥]+)");
        static Regex regEnglish = new Regex("[a-zA-Z]+");
        public static bool DoAdd = false;
        public static bool DoRegex = false;
        /// <summary>
        /// Style objects whose font was already replaced; List.Contains compares with Equals.
        /// </summary>
        static List<object> OnSetItem = new List<object>();
        static object CandaraFont = null;
        /// <summary>
        /// Returns the translated text, or the input unchanged when nothing applies; obj, when not
        /// null, is a style with a "font" property.
        /// </summary>
        public static string DoInjection(string txt, object obj)
        {
            string oldTxt=txt;
            if (string.IsNullOrEmpty(txt)) return txt;
            if (path == null)
            {
                path = Environment.CurrentDirectory + @"\strmap.txt";
                if (!File.Exists(path)) File.Create(path).Close();
            }
            // Asks UnityEngine.Resources.FindObjectsOfTypeAll, found in obj's assembly, for every
            // loaded object of the font property's type. The first whose ToString contains "Arial"
            // is kept.
            if(CandaraFont==null&&obj!=null)
            {
                PropertyInfo propertyInfo = obj.GetType().GetProperty("font");
                Type type = obj.GetType().Assembly.GetType("UnityEngine.Resources");
                MethodInfo[] methods= type.GetMethods();
                for(int i=0;i<methods.Length;i++)
                {
                    MethodInfo method=methods[i];
                    if(method.Name== "FindObjectsOfTypeAll" && !method.IsGenericMethodDefinition)
                    {
                        object mlst = method.Invoke(null, new object[] { propertyInfo.PropertyType });
                        foreach (object i2 in (mlst as System.Collections.IEnumerable))
                        {
                            if (i2.ToString().IndexOf("Arial") >= 0)
                            {
                                CandaraFont = i2;
                                break;
                            }
                        }

                    }
                }
            }
            // Each style object gets the font once.
            if(obj!=null && (!OnSetItem.Contains(obj))&& CandaraFont != null)
            {
                OnSetItem.Add(obj);
                PropertyInfo info = obj.GetType().GetProperty("font");
                info.SetValue(obj, CandaraFont, null);
            }
            // A reload only adds or overwrites entries, so removed lines stay in memory. With
            // DoAdd on, the next reload is 5 seconds later; otherwise lastRead is set a minute
            // ahead, so the gap is about 65 seconds.
            if((DateTime.Now- lastRead).TotalSeconds > 5)
            {
                if (File.Exists(path))
                {
                    using (StreamReader sr = File.OpenText(path))
                    {
                        while (!sr.EndOfStream)
                        {
                            string txtmap = sr.ReadLine();
                            // "NEW" turns on appending of unknown strings and "DOREGEX" turns on
                            // regex rules; nothing here turns them off.
                            if(txtmap== "NEW")
                            {
                                DoAdd = true;
                            }
                            else if(txtmap== "DOREGEX")
                            {
                                DoRegex = true;
                            }
                            else
                            {
                                // Only lines with exactly one '|' count, so "Start|Début" maps
                                // Start; lines with no '|' or with two are ignored.
                                string[] kv = txtmap.Split('|');
                                if (kv.Length == 2)
                                {
                                    // "(?" marks a pattern, typically one with a named group such
                                    // as (?<key>...).
                                    if(kv[0].IndexOf("(?")>=0)
                                    {
                                        RegDicMap[kv[0]] = kv[1];
                                    }
                                    else
                                    {
                                        DicMap[kv[0]] = kv[1];
                                        if (!NewStr.Contains(kv[0])) NewStr.Add(kv[0]);
                                    }
                    
                                }
                            }
                        }

                    }
                    if (DoAdd) lastRead = DateTime.Now;
                    else
                        lastRead = DateTime.Now.AddMinutes(1);
                }
            }
            // Text with characters in the regChina range, or with no Latin letter, is left
            // untouched and not recorded.
            if (regChina.IsMatch(txt)) return txt;
            if (!regEnglish.IsMatch(txt)) return txt;
            // Appends live counts of the cache, both maps, styled objects and known strings.
            if(txt== "Exit Game") return txt + "[" + CacheItemMap.Count + "][" + DicMap.Count + "][" + RegDicMap.Count + "][" + OnSetItem.Count + "][" + NewStr.Count + "]";
            if (DicMap.ContainsKey(txt)) return DicMap[txt];
            if(CacheItemMap.ContainsKey(txt))
            {
                CacheItemMap[txt].LastActiveTime = DateTime.Now;
                return CacheItemMap[txt].Value;
            }
            // Eviction runs at most every 30 seconds. It walks a copy of the values, because
            // removing from a Dictionary while enumerating it throws.
            if((DateTime.Now-LastClear).TotalSeconds > 30)
            {
                foreach(CacheItem ci in new List<CacheItem>(CacheItemMap.Values))
                {
                    if((DateTime.Now - ci.LastActiveTime).TotalSeconds > 30)
                    {
                        CacheItemMap.Remove(ci.Key);
                    }
                }
                LastClear = DateTime.Now;
            }
            // Rules run in dictionary order. Literal and "key" rules change txt and the loop goes
            // on, so later patterns see the partly replaced text.
            if (DoRegex)
            {
                foreach (KeyValuePair<string, string> kv in RegDicMap)
                {

                    Regex reg = null;
                    if (RegexsMap.ContainsKey(kv.Key))
                    {
                        reg = RegexsMap[kv.Key];
                    }
                    else
                    {
                        reg = new Regex(kv.Key);
                        RegexsMap.Add(kv.Key, reg);
                    }
                    Match match = reg.Match(txt);
                    // A match without a non-empty "key" group is skipped.
                    string str = match.Groups["key"].Value;
                    if (match.Success && !string.IsNullOrEmpty(str))
                    {
                        if (kv.Value == "pass")
                        {
                            // "pass" returns the text unchanged only when the key group is the
                            // whole string, so nothing is recorded or cached for it.
                            if (str.Length == txt.Length)
                            {
                                return txt;
                            }
                        }
                        else if (kv.Value == "key")
                        {
                            if (DicMap.ContainsKey(str))
                            {
                                txt = txt.Replace(str, DicMap[str]);
                            }
                            else
                            {
                                // Clearing oldTxt puts the result in the cache under "", which no
                                // lookup reaches because empty input returns early. The text is
                                // then handled again on each call, and the fragment is recorded.
                                oldTxt = "";
                                AddNewStr(str);
                            }
                            
                        }
                        else if(kv.Value.IndexOf("key")>=0)
                        {
                            if (DicMap.ContainsKey(str))
                            {
                                // Every "key" in the template becomes the key group's translation,
                                // then value1, value2 and so on in turn until the first one the
                                // template lacks. Example: rule "(?<key>\w+): (?<value1>\d+)|key =
                                // value1", DicMap Gold→Or, text "Gold: 5" gives "Or = 5".
                                txt = kv.Value.Replace("key", DicMap[str]);
                                for (int i = 1; i <= 5; i++)
                                {
                                    string vn = "value" + i;
                                    if (kv.Value.IndexOf(vn) >= 0)
                                    {
                                        string value = match.Groups[vn].Value;
                                        if (DicMap.ContainsKey(value))
                                        {
                                            txt = txt.Replace(vn, DicMap[value]);
                                        }
                                        else
                                        {
                                            txt = txt.Replace(vn, value);
                                            AddNewStr(str);
                                        }

                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                return txt;
                            }
                            else
                            {
                                AddNewStr(str);
                                return txt;
                            }
                            
                        }
                        else
                        {
                            // Any other value replaces each occurrence of the captured text with
                            // that literal value.
                            txt = txt.Replace(str, kv.Value);

                        }

                    }
                }
            }
            try
            {
                // Output equal to input means nothing matched, so the whole text is recorded as
                // new. The result is cached under the original text either way. Any exception here
                // is discarded and txt is still returned.
                if (oldTxt == txt) AddNewStr(txt);
                CacheItemMap[oldTxt] = new CacheItem() { Key = oldTxt, Value = txt, LastActiveTime = DateTime.Now };
            }
            catch
            {

            }
            return txt;
        }

        public static void AddNewStr(string txt)
        {
            
            // Strings with characters in the regChina range are never appended to the map.
            if(regChina.IsMatch(txt))
            {
                return;
            }
            if (DoAdd)
            {
                
                if (!NewStr.Contains(txt))
                {
                    NewStr.Add(txt);
                    using (StreamWriter sw = File.AppendText(path))
                    {
                        // Appends "text|translation"; the next reload puts it in DicMap. If the
                        // helper prints nothing, ReadLine returns null and the line ends in "|".
                        sw.WriteLine(txt +"|" + GetTranslateStr(txt));
                    }
                }
            }
        }
        /// <summary>
        /// Runs TranslateApp.exe from the current directory with the quoted text and no window. It
        /// returns the first line of its UTF-8 output and blocks until the process exits.
        /// </summary>
        public static string GetTranslateStr(string str)
        {
            Process pc = new Process();
            pc.StartInfo = new ProcessStartInfo();
            pc.StartInfo.FileName = Environment.CurrentDirectory+ @"\TranslateApp.exe";
            pc.StartInfo.Arguments = QuoteArgument(str); //传参
            pc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            pc.StartInfo.RedirectStandardOutput = true; //关键
            pc.StartInfo.StandardOutputEncoding = UTF8Encoding.UTF8;
            pc.StartInfo.UseShellExecute = false;
            pc.StartInfo.CreateNoWindow = true;
            pc.Start();
            StreamReader sr = pc.StandardOutput; //获得输出结果
            String str2 = sr.ReadLine();
            pc.WaitForExit();
            return str2;
        }

        /// <summary>
        /// Wraps arg in double quotes so the child process receives it as one argument. Backslashes
        /// before a quote are doubled and one more is added to escape it. Trailing backslashes are
        /// doubled so they cannot escape the closing quote. Example: a\"b becomes "a\\\"b", and
        /// c:\d\ becomes "c:\d\\".
        /// </summary>
        static string QuoteArgument(string arg)
        {
            if (arg == null) arg = "";
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"') sb.Append('\\', backslashes * 2 + 1);
                else sb.Append('\\', backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Passes the style to DoInjection, so its font can be replaced; LabelX passes null, so
        /// only the text is translated.
        /// </summary>
        public static void Label(object position, string text, object style)
        {
            text = DoInjection(text, style);
            LabelA(position, text, style);
        }

        public static void LabelX(object position, string text, object style)
        {
            text = DoInjection(text, null);
            LabelA(position, text, style);
        }

        public static void LabelA(object position, string text, object style)
        {
        }
    }
}
