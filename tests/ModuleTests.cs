/*
 * Checks that loading yields the mod's own module class and that its settings, session and save
 * data objects are the mod's types, all defined in the same assembly as the module.
 */
using Celeste.Mod;
using Xunit;

namespace Motivation.Tests;

public class ModuleTests
{
    [Fact]
    public void LoadsWithItsOwnSettingsSessionAndSaveData()
    {
        EverestModule module = Host.Module;
        Assert.Equal("Celeste.Mod.Motivation.MotivationModule", module.GetType().FullName);
        Assert.Equal("MotivationModuleSettings", module._Settings.GetType().Name);
        Assert.Equal("MotivationModuleSession", module._Session.GetType().Name);
        Assert.Equal("MotivationModuleSaveData", module._SaveData.GetType().Name);
        Assert.All(new object[] { module._Settings, module._Session, module._SaveData }, o => Assert.Same(module.GetType().Assembly, o.GetType().Assembly));
    }
}
