/*
 * Holds English UI texts loaded from a JSON resource embedded in the assembly and looks them up by
 * key. Initialize reads the resource synchronously into a concurrent dictionary and returns an
 * already completed task. The indexer falls back to the key itself, so a text missing from the
 * file shows its raw key.
 */
using MiteRia.Resources.Interface;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Util.Logger;

namespace MiteRia.Resources
{
    public class TranslationModel : ITranslationModel
    {
        private const string ResourceName = "MiteRiaNet4.Resources.en.json";

        public ConcurrentDictionary<string, string> TranslationDictionary { get; set; } = new ConcurrentDictionary<string, string>();

        // The English text of the key, or the key itself when it has none.
        public string this[string key]
        {
            get
            {
                // A null key or a null dictionary also falls through to returning the key, so
                // lookups do not throw here.
                if (key != null && TranslationDictionary != null && TranslationDictionary.TryGetValue(key, out string text))
                {
                    return text;
                }
                return key;
            }
        }

        // Loads the texts before it returns: StartupModel does not await it.
        public Task Initialize()
        {
            try
            {
                using (Stream stream = typeof(TranslationModel).Assembly.GetManifestResourceStream(ResourceName))
                {
                    if (stream == null)
                    {
                        // A missing resource is logged and leaves the dictionary as it was.
                        A91Logger.WriteLine("TranslationModel -> Resource not found: " + ResourceName);
                        return Task.CompletedTask;
                    }
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        Dictionary<string, string> texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
                        foreach (KeyValuePair<string, string> text in texts)
                        {
                            // Entries are merged by assignment, so a second call overwrites
                            // matching keys and keeps the rest. A JSON body of null makes this
                            // loop throw, and the catch logs it.
                            TranslationDictionary[text.Key] = text.Value;
                        }
                        A91Logger.WriteLine($"TranslationModel -> Loaded {texts.Count} texts");
                    }
                }
            }
            catch (Exception e)
            {
                A91Logger.Exception("TranslationModel", "Initialize", e.Message);
            }
            return Task.CompletedTask;
        }
    }
}
