/*
 * Exercises the configuration provider against seeded data. It reads configurations with their
 * environment, location and settings, narrows settings by app domain and by the public flag, and
 * saves configurations, settings, locations, environments and app domains. Every test goes through
 * TestHost.Provider, which TestHost also installs in ConfigurationManager, so the
 * ConfigurationManager checks at the end read the same source.
 */
using System.Linq;
using Fenrario.Trinity.Common.Configuration;
using Fenrario.Trinity.Server.Common.Configuration;
using Xunit;
using AppDomain = Fenrario.Trinity.Common.Configuration.AppDomain;

namespace Fenrario.Trinity.Server.Common.Tests
{
  public class ConfigurationTests
  {
    private readonly ConfigurationProviderExtended provider = TestHost.Provider;

    [Fact]
    public void ReadsConfigurationsWithEnvironmentLocationAndSettings()
    {
      // Keys are sorted before comparing because dictionary order is not guaranteed.
      var configuration = provider.GetConfiguration(1);
      Assert.Equal("Main", configuration.Name);
      Assert.Equal("primary-site.example", configuration.SystemEnvironment.SystemLocation.Name);
      Assert.Equal(new[] { "Secret", "SiteName", "Timeout" }, configuration.Settings.Keys.OrderBy(k => k));
      // Environment 2 has one configuration, id 2, which is also its default and sets Timeout to
      // "5".
      Assert.Equal(1, provider.GetDefaultConfiguration().Id);
      Assert.Equal("5", provider.GetDefaultConfiguration(2).Settings["Timeout"].Value);
      Assert.Equal(new int?[] { 2 }, provider.GetConfigurations(2).Select(c => c.Id));
    }

    [Fact]
    public void SettingsAreThoseOfTheAppDomainAndTheGlobalOnesAndOnlyPublicWhenAsked()
    {
      // Each app domain gets its own settings plus the global ones: Trinity.Service sees SiteName
      // with its own value and Timeout, and Trinity.Internal sees Secret and SiteName.
      var service = provider.GetConfiguration(1, "Trinity.Service").Settings;
      Assert.Equal(new[] { "SiteName", "Timeout" }, service.Keys.OrderBy(k => k));
      Assert.Equal("North service", service["SiteName"].Value);
      Assert.Equal(new[] { "Secret", "SiteName" }, provider.GetConfiguration(1, "Trinity.Internal").Settings.Keys.OrderBy(k => k));
      // Passing true keeps only public settings, so Secret drops out.
      Assert.DoesNotContain("Secret", provider.GetDefaultConfiguration("Trinity.Internal", null, true).Settings.Keys);
      Assert.DoesNotContain("Secret", provider.GetConfigurations(1, true).Single().Settings.Keys);
    }

    [Fact]
    public void SavesConfigurationsAndTheirSettings()
    {
      var environment = provider.GetDefaultEnvironment();
      // A null id inserts a new configuration; the new id is not returned, so the row is found
      // again by name.
      provider.UpdateConfiguration(new ConfigurationInfo(null, "Saved", null, false, "2.0", environment, new System.Collections.Generic.Dictionary<string, Setting>()));
      var saved = provider.GetConfigurations(environment.Id).Single(c => c.Name == "Saved");
      saved.Version = "2.1";
      // The new setting carries saved.Id.Value to tie it to this configuration; saving the loaded
      // object updates its version and adds the setting.
      saved.Settings.Add("Mode", new Setting(null, "Mode", "fast", "Run mode", 1, saved.Id.Value, 1, 1));
      provider.UpdateConfiguration(saved);
      var reloaded = provider.GetConfiguration(saved.Id.Value);
      Assert.Equal("2.1", reloaded.Version);
      Assert.Equal("fast", reloaded.Settings["Mode"].Value);

      int count = provider.GetConfigurations().Count;
      // With no environment the save throws before storing anything, as the unchanged count shows.
      Assert.Throws<System.NullReferenceException>(() => provider.UpdateConfiguration(new ConfigurationInfo(null, "NoEnvironment", null, false, "1", null, null)));
      Assert.Equal(count, provider.GetConfigurations().Count);
    }

    [Fact]
    public void ReadsAndSavesSettings()
    {
      Assert.Equal("30", provider.GetSetting("Timeout", "Trinity.Service").Value);
      Assert.Equal("5", provider.GetSetting("Timeout", "Trinity.Service", 2).Value);
      Setting setting;
      // A missing key gives false and a null out value.
      Assert.False(provider.TryGetSetting("Missing", "Trinity.Service", out setting, null));
      Assert.Null(setting);

      provider.UpdateSetting(new Setting(null, "Retries", "3", "Attempts", 1, 2, 2, 1));
      Assert.True(provider.TryGetSetting("Retries", "Trinity.Service", out setting, 2));
      // Only the value changes: it reads back as the text "4" and the description stays.
      provider.UpdateSettingValue(setting.Id.Value, 4);
      var updated = provider.GetSetting("Retries", "Trinity.Service", 2);
      Assert.Equal("4", updated.Value);
      Assert.Equal("Attempts", updated.Description);
    }

    [Fact]
    public void ReadsAndSavesLocationsWithTheirEnvironments()
    {
      // Saving a location also stores environments added to its SystemEnvironments, both for a new
      // location with a null id and for an existing one.
      Assert.Equal("primary-site.example", provider.GetDefaultLocation().Name);
      var location = provider.GetSystemLocations().Single(l => l.Name == "other-site.example");
      location.SystemEnvironments.Add("Lab", new SystemEnvironment(null, "Lab", "Lab plants", location));
      provider.UpdateSystemLocation(location);
      Assert.Contains("Lab", provider.GetSystemEnvironments(location.Id).Select(e => e.Name));
      var newLocation = new SystemLocation(null, "tertiary.example");
      newLocation.SystemEnvironments.Add("Pilot", new SystemEnvironment(null, "Pilot", "Pilot plants", newLocation));
      provider.UpdateSystemLocation(newLocation);
      var id = provider.GetSystemLocations().Single(l => l.Name == "tertiary.example").Id;
      Assert.Equal(new[] { "Pilot" }, provider.GetSystemEnvironments(id).Select(e => e.Name));
    }

    [Fact]
    public void ReadsAndSavesEnvironments()
    {
      Assert.Equal("Production", provider.GetDefaultEnvironment().Name);
      Assert.Equal(new[] { "Production" }, provider.GetSystemEnvironments(1).Select(e => e.Name));
      provider.UpdateSystemEnvironment(new SystemEnvironment(null, "Staging", "Before production", provider.GetDefaultLocation()));
      Assert.Contains("Staging", provider.GetSystemEnvironments().Select(e => e.Name));
      // An environment may have no location and reads back with a null SystemLocation.
      provider.UpdateSystemEnvironment(new SystemEnvironment(null, "Sandbox", "No site", null));
      Assert.Null(provider.GetSystemEnvironments().Single(e => e.Name == "Sandbox").SystemLocation);
    }

    [Fact]
    public void ReadsAndSavesAppDomains()
    {
      Assert.Equal(new[] { "Trinity.Service" }, provider.GetAppDomains(2).Select(a => a.AssemblyName));
      provider.UpdateAppDomain(new AppDomain(null, "Reports", "Trinity.Reports", "Reporting", false, true));
      // A null filter lists every app domain, including the one just saved.
      Assert.Contains("Trinity.Reports", provider.GetAppDomains(null).Select(a => a.AssemblyName));
    }

    [Fact]
    public void ReadsAccessLevelsAndSettingCategories()
    {
      Assert.Equal(3, provider.GetAccessLevels().Count);
      Assert.Equal(3, provider.GetSettingCategories().Count);
      Assert.Equal("Database", provider.GetSettingCategory(2).Name);
      // An unknown category id gives null rather than throwing.
      Assert.Null(provider.GetSettingCategory(99));
    }

    [Fact]
    public void GivesTheConfigurationAsXml()
    {
      Assert.Contains("<configurationname>Main</configurationname>", ConfigurationData.GetConfigurationAsXml(1));
    }

    [Fact]
    public void CreateUpdateReturnsTheNewIdOnCreateAndTheGivenIdOnUpdate()
    {
      // Without an id the helper inserts and returns the new id; with an id it renames that
      // location and returns the same id.
      int id = ConfigurationData.CreateUpdateSystemLocation("new-site.example");
      Assert.True(id > 2);
      Assert.Equal(id, ConfigurationData.CreateUpdateSystemLocation("renamed-site.example", id));
      Assert.Equal("renamed-site.example", provider.GetSystemLocations().Single(l => l.Id == id).Name);
    }

    [Fact]
    public void ConfigurationManagerGivesTheActiveConfigurationAndConnectionStrings()
    {
      // ConfigurationManager's current configuration is the provider's default, id 1.
      Assert.Equal(1, ConfigurationManager.CurrentConfiguration.Id);
      Assert.Contains("14330", ConfigurationManager.ConnectionString(DatabaseConnections.DatabaseConnectionEnum.Default));
    }
  }
}
