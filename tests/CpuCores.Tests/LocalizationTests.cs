/*
 * Checks the XAML string dictionaries for every language. Each must have exactly the English keys
 * and the expected number of '#' marks in two of its strings. Each dictionary, and the startup
 * window, must also be compiled into the assembly's WPF resources under the path the program loads
 * it from.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml.Linq;
using CpuCores.Config;
using Xunit;

namespace CpuCores.Tests
{
    public class LocalizationTests
    {
        /// <summary>
        /// The XAML language namespace, where each dictionary entry's x:Key attribute lives.
        /// </summary>
        private static readonly XNamespace XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        // Same codes as MainWindow.getAvailableCultures.
        private static readonly string[] Codes =
        {
            "EN", "DE", "RU", "FR", "PL", "KO", "ZH", "AR", "BG", "CS", "DA", "EL", "ES",
            "FI", "IT", "HU", "JA", "NL", "NO", "RO", "SV", "TH", "TR", "UK", "PT-PT", "PT-BR"
        };

        private static XElement[] LoadStrings(string code)
        {
            // The dictionaries are read as loose files copied next to the test binaries, under
            // Resources.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Localization-" + code + ".xaml");
            Assert.True(File.Exists(path), "Missing dictionary: " + path);
            return XDocument.Load(path).Root.Elements().ToArray();
        }

        private static string Text(XElement[] strings, string key)
        {
            // Single throws if the key is missing or appears twice, which fails the test.
            return strings.Single(e => (string)e.Attribute(XamlNamespace + "Key") == key).Value;
        }

        [Fact]
        public void AllDictionariesHaveEnglishKeysAndValidPlaceholders()
        {
            // Keys are sorted ordinally so the order of entries does not matter, and SequenceEqual
            // then catches missing, extra or duplicated keys.
            string[] englishKeys = LoadStrings("EN").Select(e => (string)e.Attribute(XamlNamespace + "Key")).OrderBy(k => k, StringComparer.Ordinal).ToArray();
            Assert.NotEmpty(englishKeys);

            foreach (string code in Codes)
            {
                XElement[] strings = LoadStrings(code);
                string[] keys = strings.Select(e => (string)e.Attribute(XamlNamespace + "Key")).OrderBy(k => k, StringComparer.Ordinal).ToArray();

                Assert.True(englishKeys.SequenceEqual(keys), "Keys of " + code + " differ from EN");
                // Every language needs two '#' in the filter message and one '#' in the process
                // button label.
                Assert.True(Text(strings, "TEXT_FILTER_MESSAGE").Count(c => c == '#') == 2, code + ": TEXT_FILTER_MESSAGE needs two '#'");
                Assert.True(Text(strings, "TEXT_BTN_PROCESS_LABEL").Count(c => c == '#') == 1, code + ": TEXT_BTN_PROCESS_LABEL needs one '#'");
            }
        }

        [Fact]
        public void StartupWindowAndDictionariesAreCompiledWhereTheProgramLooksForThem()
        {
            string[] names;
            // WPF compiles XAML pages into BAML entries of this resource, named by their
            // lower-cased relative paths.
            using (Stream stream = typeof(ConfigManager).Assembly.GetManifestResourceStream("CpuCores.g.resources"))
            using (ResourceReader reader = new ResourceReader(stream))
            {
                names = reader.Cast<System.Collections.DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
            }

            // App.xaml's StartupUri="MainWindow.xaml" resolves against the application root.
            Assert.Contains("mainwindow.baml", names);
            foreach (string code in Codes)
            {
                // A code such as PT-BR maps to resources/localization-pt-br.baml.
                Assert.Contains("resources/localization-" + code.ToLowerInvariant() + ".baml", names);
            }
        }
    }
}
