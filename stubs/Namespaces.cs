// Stand-in: MonoMod and Everest's Celeste.Mod.Helpers are named by the mod only in `using` lines.
// No registry serves them, so their namespaces are declared here, empty, and compiled into the mod.
namespace MonoMod { }
namespace MonoMod.Cil { }
namespace MonoMod.Utils { }
namespace MonoMod.RuntimeDetour.HookGen { }
namespace Celeste.Mod.Helpers { }
