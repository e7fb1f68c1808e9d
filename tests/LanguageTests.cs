/*
 * Tests for the static Loc translator and the page-search matcher. Loc's language and Changed
 * event are shared, so the first test unsubscribes and restores English in finally.
 */
using Aether.Services;

namespace Aether.Tests;

public class LanguageTests
{
    [Fact]
    public void SetSwitchesEveryLookupAndIgnoresAnUnknownCode()
    {
        int changed = 0;
        void Count() => changed++;
        Loc.Changed += Count;
        try
        {
            Loc.Set("sl");
            // Setting the same code twice raises Changed once, and the unknown code leaves
            // Slovenian current, so the count is 1.
            Loc.Set("sl");
            Loc.Set("xx");
            Assert.Equal(("sl", 1), (Loc.Current, changed));
            Assert.Equal("Domov", Loc.T("nav.home", "Home"));
            Assert.Equal("Prekliči", Loc.Tx("Cancel"));
            Assert.Equal("Ni bilo mogoče shraniti: x", Loc.Tf("Could not save: {0}", "x"));
            // Text with no translation comes back as the given English.
            Assert.Equal("No such text", Loc.Tx("No such text"));
            // The navigation headings, in every language the settings offer.
            foreach (var (code, _) in Loc.Languages)
            {
                Loc.Set(code);
                foreach (var (key, english) in new[] { ("nav.group.protect", "PROTECT"), ("nav.group.recover", "RECOVER"),
                             ("nav.group.rescue", "RESCUE"), ("nav.group.security", "SECURITY"), ("nav.group.manage", "MANAGE") })
                    Assert.True(code == "en" || Loc.T(key, english) != english, $"{key} in {code}");
            }
        }
        finally { Loc.Changed -= Count; Loc.Set("en"); }
    }

    [Fact]
    public void PageSearchMatchesEveryWordInTitleKeyOrAliases()
    {
        Assert.True(CommandSearch.Matches("Varnostna kopija", "Varnostna kopija", "backup", "backup image protect"));
        // YARA matches the lowercase yara in the aliases because case is ignored.
        Assert.True(CommandSearch.Matches("YARA", "Iskanje zlonamerne kode", "security", "malware yara defender"));
        Assert.True(CommandSearch.Matches("backup protect", "Back up", "backup", "backup image schedule protect"));
        Assert.False(CommandSearch.Matches("restore", "Clone a disk", "clone", "copy disk"));
        // Every word must appear, and "clone" is in none of the title, key or aliases, so the
        // query fails even though "backup" matches.
        Assert.False(CommandSearch.Matches("backup clone", "Back up", "backup", "backup image schedule protect"));
    }
}
