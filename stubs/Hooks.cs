// Stand-ins for the hook events that MonoMod's HookGen generates for the game: an On.* event
// wraps the method's own body in each added hook, and an IL.* event rewrites the method's IL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using MonoMod.Cil;

internal static class HookChain
{
    // The last added hook runs outermost, each hook getting the next as orig, as HookGen's
    // detours do.
    internal static TOrig Wrap<THook, TOrig>(THook hooks, TOrig body, Func<THook, TOrig, TOrig> wrap) where THook : Delegate
    {
        foreach (THook hook in hooks?.GetInvocationList() ?? Array.Empty<Delegate>())
        {
            body = wrap(hook, body);
        }
        return body;
    }
}

namespace On
{
    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);

        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);

        public static event hook_OnModsInit OnModsInit;

        internal static void Run(global::RainWorld self, orig_OnModsInit body)
        {
            HookChain.Wrap(OnModsInit, body, (hook, orig) => s => hook(orig, s))(self);
        }
    }
}

namespace On.HUD
{
    public static class HUD
    {
        public delegate void orig_InitSinglePlayerHud(global::HUD.HUD self, RoomCamera cam);

        public delegate void hook_InitSinglePlayerHud(orig_InitSinglePlayerHud orig, global::HUD.HUD self, RoomCamera cam);

        public static event hook_InitSinglePlayerHud InitSinglePlayerHud;

        internal static void Run(global::HUD.HUD self, RoomCamera cam, orig_InitSinglePlayerHud body)
        {
            HookChain.Wrap(InitSinglePlayerHud, body, (hook, orig) => (s, c) => hook(orig, s, c))(self, cam);
        }
    }
}

namespace IL.HUD
{
    public static class SubregionTracker
    {
        private static readonly Harmony harmony = new Harmony("stubs.il.hud.subregiontracker");
        private static ILContext.Manipulator manipulators;

        public static event ILContext.Manipulator Update
        {
            add { manipulators += value; Repatch(); }
            remove { manipulators -= value; Repatch(); }
        }

        // Harmony runs the transpiler on the method's original IL each time it patches, so the
        // added manipulators are applied anew.
        private static void Repatch()
        {
            MethodInfo target = typeof(global::HUD.SubregionTracker).GetMethod(nameof(global::HUD.SubregionTracker.Update));
            harmony.UnpatchAll(harmony.Id);
            if (manipulators != null)
            {
                harmony.Patch(target, transpiler: new HarmonyMethod(typeof(SubregionTracker), nameof(Transpiler)));
            }
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator, MethodBase original)
        {
            ILContext il = new ILContext(original, instructions.ToList(), generator);
            manipulators(il);
            return il.Instrs;
        }
    }
}
