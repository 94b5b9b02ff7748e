// Stand-in for the parts of MonoMod (RuntimeDetour and Cil) that the plug-in calls. The run-time
// patching is handed to Harmony; ILContext holds Harmony's instruction list of the method.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Emit = System.Reflection.Emit;

namespace MonoMod.RuntimeDetour
{
    // Redirects calls of one method to another until disposed.
    public class Detour : IDisposable
    {
        private static readonly Dictionary<MethodBase, MethodBase> targets = new Dictionary<MethodBase, MethodBase>();
        private readonly Harmony harmony = new Harmony("stubs.detour." + Guid.NewGuid());
        private readonly MethodBase from;

        public Detour(MethodBase from, MethodBase to)
        {
            this.from = from;
            // Only one target is kept per method, so a second Detour of the same method replaces
            // the first one's target, unlike MonoMod, which chains them.
            targets[from] = to;
            harmony.Patch(from, transpiler: new HarmonyMethod(typeof(Detour), nameof(Transpiler)));
        }

        // The method's body becomes: load each argument, call the target, return.
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            int count = original.GetParameters().Length + (original.IsStatic ? 0 : 1);
            for (int i = 0; i < count; i++)
            {
                yield return CodeInstruction.LoadArgument(i);
            }
            yield return new CodeInstruction(Emit.OpCodes.Call, targets[original]);
            yield return new CodeInstruction(Emit.OpCodes.Ret);
        }

        public void Dispose()
        {
            harmony.UnpatchAll(harmony.Id);
            targets.Remove(from);
        }
    }
}

namespace MonoMod.Cil
{
    public enum MoveType
    {
        Before,
        // The labels of the instruction found move onto the first instruction emitted there.
        AfterLabel
    }

    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        public MethodBase Method;
        public List<CodeInstruction> Instrs;
        public Emit.ILGenerator Generator;

        public ILContext(MethodBase method, List<CodeInstruction> instrs, Emit.ILGenerator generator)
        {
            Method = method;
            Instrs = instrs;
            Generator = generator;
        }

        public override string ToString()
        {
            // Gives only the declaring type and method name, unlike MonoMod, whose ILContext also
            // lists the method's instructions.
            return Method.DeclaringType.FullName + "::" + Method.Name;
        }
    }

    public class ILLabel
    {
        public Emit.Label Target;

        public ILLabel(Emit.Label target)
        {
            Target = target;
        }
    }

    public class ILCursor
    {
        // Cecil's op codes are mapped by name onto System.Reflection.Emit's.
        private static readonly Dictionary<string, Emit.OpCode> opCodes = typeof(Emit.OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (Emit.OpCode)f.GetValue(null)).ToDictionary(o => o.Name);

        public ILContext Context;
        public int Index;
        private bool moveLabels;

        public ILCursor(ILContext context)
        {
            Context = context;
        }

        public ILLabel DefineLabel()
        {
            return new ILLabel(Context.Generator.DefineLabel());
        }

        public bool TryGotoNext(params Func<CodeInstruction, bool>[] predicates)
        {
            return TryGotoNext(MoveType.Before, predicates);
        }

        // Moves the cursor before the first run of instructions, from the cursor on, that the
        // predicates match one by one.
        public bool TryGotoNext(MoveType moveType, params Func<CodeInstruction, bool>[] predicates)
        {
            List<CodeInstruction> instrs = Context.Instrs;
            for (int i = Index; i + predicates.Length <= instrs.Count; i++)
            {
                if (Enumerable.Range(0, predicates.Length).All(j => predicates[j](instrs[i + j])))
                {
                    Index = i;
                    moveLabels = moveType == MoveType.AfterLabel;
                    return true;
                }
            }
            return false;
        }

        public void MarkLabel(ILLabel label)
        {
            // Marking adds the label to the instruction's labels, unlike MonoMod, which sets the
            // label's target, so marking one label twice puts it on two instructions here instead
            // of moving it.
            Context.Instrs[Index].labels.Add(label.Target);
        }

        public void Emit(Mono.Cecil.Cil.OpCode opcode)
        {
            Insert(new CodeInstruction(opCodes[opcode.Name]));
        }

        public void Emit(Mono.Cecil.Cil.OpCode opcode, int value)
        {
            Insert(new CodeInstruction(opCodes[opcode.Name], value));
        }

        public void Emit(Mono.Cecil.Cil.OpCode opcode, ILLabel label)
        {
            Insert(new CodeInstruction(opCodes[opcode.Name], label.Target));
        }

        public void EmitDelegate<T>(T cb) where T : Delegate
        {
            Insert(CodeInstruction.CallClosure(cb));
        }

        // Inserts before the cursor's instruction and moves the cursor past what was inserted.
        private void Insert(CodeInstruction instruction)
        {
            if (moveLabels)
            {
                instruction.labels.AddRange(Context.Instrs[Index].labels);
                Context.Instrs[Index].labels.Clear();
                moveLabels = false;
            }
            Context.Instrs.Insert(Index++, instruction);
        }
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchLdarg(this CodeInstruction instr, int value)
        {
            return instr.IsLdarg(value);
        }

        public static bool MatchLdcI4(this CodeInstruction instr, int value)
        {
            return instr.LoadsConstant(value);
        }

        public static bool MatchLdfld(this CodeInstruction instr, string typeFullName, string name)
        {
            return instr.opcode == Emit.OpCodes.Ldfld && IsField(instr.operand, typeFullName, name);
        }

        public static bool MatchStfld(this CodeInstruction instr, string typeFullName, string name)
        {
            return instr.opcode == Emit.OpCodes.Stfld && IsField(instr.operand, typeFullName, name);
        }

        public static bool MatchBle(this CodeInstruction instr, out ILLabel value)
        {
            bool match = instr.opcode == Emit.OpCodes.Ble || instr.opcode == Emit.OpCodes.Ble_S;
            value = match ? new ILLabel((Emit.Label)instr.operand) : null;
            return match;
        }

        private static bool IsField(object operand, string typeFullName, string name)
        {
            return operand is FieldInfo field && field.DeclaringType.FullName == typeFullName && field.Name == name;
        }
    }
}
