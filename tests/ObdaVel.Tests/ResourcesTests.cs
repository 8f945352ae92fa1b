/*
 * Checks the assembly's embedded resources: the compiled WPF resources must hold the main window's
 * view, and the resource manager must return non-empty text for each message name the window and
 * parser use.
 */
using System.Collections;
using System.Linq;
using System.Resources;
using ObdaVel.Helpers;
using Xunit;

namespace ObdaVel.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void TheWindowsViewIsEmbeddedWhereInitializeComponentLoadsIt()
        {
            var assembly = typeof(CycleLogParser).Assembly;
            // The keys inside "EOR Export.g.resources" are lower-case resource paths, so the view
            // is looked up as "mainwindow.baml".
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("EOR Export.g.resources")))
            {
                Assert.Contains("mainwindow.baml", reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key));
            }
        }

        [Fact]
        public void EveryMessageTheWindowAndParserAskForHasAText()
        {
            // Every name that MainWindow and CycleLogParser pass to GetString.
            string[] names = { "Alert", "Alert_Host", "Alert_download", "Duplicate_entry", "Update_Success", "Update_Success_msg",
                "Update_Fail", "Update_Fail_msg", "No_entry", "Confirmation", "Confirmation_msg", "Success", "Success_Msg",
                "Fail", "Select_Host", "ValidIP", "Overwrite" };
            foreach (string name in names)
            {
                // Passing the name as the assertion message shows which entry lacks text when the
                // test fails.
                Assert.False(string.IsNullOrEmpty(CycleLogParser.ResourceManager.GetString(name)), name);
            }
        }
    }
}
