/*
 * Checks that list texts, the list header and creature names follow the game's language, how
 * unknown or missing languages fall back, and that placeholders sit where each language puts them.
 */
using SpawnTracker;
using UnityEngine;
using Xunit;

public class LanguageTests : WorldTest
{
    [Fact]
    public void TextsAndNamesFollowTheGamesLanguage()
    {
        CreatureSpawner spawner = Host.Spawner("Greydwarf", new Vector3(0f, 0f, 10f), 10f);
        // A 10-minute respawn with a death 4 minutes ago leaves 6:00. The creature name is the
        // localised word.
        ZDOMan.instance.DestroyZDO(Host.Spawn(spawner, 4));
        Localization.instance.m_language = "German";
        Localization.instance.m_words["enemy_greydwarf"] = "Grauzwerg";
        Assert.Equal(new[] { "  10 m  Grauzwerg: Respawn in 6:00" }, List());
        Assert.Contains("Spawner in der Nähe (F8 zum Ausblenden)", Host.Screen());

        Localization.instance.m_language = "French";
        Localization.instance.m_words["enemy_greydwarf"] = "Nain gris";
        Assert.Equal(new[] { "  10 m  Nain gris: Réapparaît dans 6:00" }, List());
        Assert.Contains("Spawners à proximité (F8 pour masquer)", Host.Screen());
    }

    [Fact]
    public void OtherLanguagesFallBack()
    {
        // A regional variant falls back to its base language, and an unknown language or a missing
        // Localization falls back to English.
        Localization.instance.m_language = "Portuguese_European";
        Assert.Equal("Spawners próximos", Texts.Get("list_title"));
        Localization.instance.m_language = "Klingon";
        Assert.Equal("2/4 near, 5/10 total", Texts.Get("counts", 2, 4, 5, 10));
        Localization.instance = null;
        Assert.Equal("Nearby spawners", Texts.Get("list_title"));
        Assert.Empty(Texts.InvalidLanguages());
    }

    [Fact]
    public void PlaceholdersKeepEachLanguagesOrder()
    {
        Localization.instance.m_language = "Turkish";
        // Turkish puts the time before the words.
        Assert.Equal("3:00 sonra yeniden doğar", Texts.Get("respawns_in", "3:00"));
    }
}
