/*
 * Builds typed getter and setter delegates for named fields. It emits a DynamicMethod when a
 * one-time probe shows emitting works, and otherwise falls back to FieldInfo reflection lambdas.
 * The probe builds a setter for a private field of EmitProbe, writes 1234 and reads it back, and
 * the result stays cached until ResetProbe. If building a real accessor fails, EmitAvailable is
 * turned off for every later call as well.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace UngodlyReignfallAI
{
    /// <summary>
    /// Compiled field accessors built with Reflection.Emit, falling back to plain
    /// reflection when emitting is unavailable or forced off.
    /// </summary>
    public static class FieldAccess
    {
        /// <summary>
        /// Read only while probing, so setting it after the probe has run has no effect until
        /// ResetProbe is called.
        /// </summary>
        public static bool ForceReflection;

        public static bool EmitAvailable { get; private set; }
        /// <summary>
        /// Reason emitting is unavailable; stays empty while the emitted backend works.
        /// </summary>
        public static string ProbeError = string.Empty;
        public static bool Probed { get; private set; }

        public static string Backend
        {
            get
            {
                return EmitAvailable
                         ? "generated setters (Reflection.Emit)"
                         : "reflection (System.Reflection)";
            }
        }

        /// <summary>
        /// The next ProbeOnce, or the next Setter or Getter call, probes again with the current
        /// ForceReflection value.
        /// </summary>
        public static void ResetProbe()
        {
            Probed = false;
            EmitAvailable = false;
            ProbeError = string.Empty;
        }

        public static void ProbeOnce()
        {
            if (Probed) return;
            // Set before the attempt, so a probe that throws is not retried on every call.
            Probed = true;
            if (ForceReflection)
            {
                EmitAvailable = false;
                ProbeError = "forced reflection backend";
                return;
            }
            try
            {
                var setter = BuildEmitSetter<EmitProbe, int>(
                    typeof(EmitProbe).GetField("_value", BindingFlags.Instance | BindingFlags.NonPublic));
                var target = new EmitProbe();
                setter(target, 1234);
                // The check reads the field back through the public property, so a setter that
                // runs without writing the field still counts as a failure.
                EmitAvailable = target.Value == 1234;
                if (!EmitAvailable) ProbeError = "the generated setter did not write the field";
            }
            catch (Exception ex)
            {
                EmitAvailable = false;
                ProbeError = ex.GetType().Name + ": " + ex.Message;
            }
        }

        private static Action<T, V> BuildEmitSetter<T, V>(FieldInfo fi)
        {
            // Making T the owner with skipVisibility true lets the emitted IL store into private
            // fields of T.
            var method = new DynamicMethod("URAI_set_" + typeof(T).Name + "_" + fi.Name, null,
                                           new[] { typeof(T), typeof(V) }, typeof(T), true);
            var il = method.GetILGenerator();
            // The IL loads the instance, then the value, stores into the field and returns.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Stfld, fi);
            il.Emit(OpCodes.Ret);
            return (Action<T, V>)method.CreateDelegate(typeof(Action<T, V>));
        }

        private static Func<T, V> BuildEmitGetter<T, V>(FieldInfo fi)
        {
            // Same construction as the setter: it loads the instance, reads the field and returns
            // its value as V.
            var method = new DynamicMethod("URAI_get_" + typeof(T).Name + "_" + fi.Name, typeof(V),
                                           new[] { typeof(T) }, typeof(T), true);
            var il = method.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, fi);
            il.Emit(OpCodes.Ret);
            return (Func<T, V>)method.CreateDelegate(typeof(Func<T, V>));
        }

        /// <summary>Compiled setter for <paramref name="field"/>, or null when AccessTools also cannot see it.</summary>
        public static Action<T, V> Setter<T, V>(string field)
        {
            // A null FieldInfo is passed on as a null delegate; the caller must check for it.
            var fi = AccessTools.Field(typeof(T), field);
            if (fi == null) return null;
            ProbeOnce();
            if (EmitAvailable)
            {
                try { return BuildEmitSetter<T, V>(fi); }
                catch (Exception ex)
                {
                    // One failed build downgrades every later accessor to reflection until
                    // ResetProbe.
                    EmitAvailable = false;
                    ProbeError = ex.GetType().Name + ": " + ex.Message;
                }
            }
            // Fallback that goes through FieldInfo.SetValue on every call, boxing value types.
            return (instance, value) => fi.SetValue(instance, value);
        }

        /// <summary>Compiled getter for <paramref name="field"/>, or null when AccessTools also cannot see it.</summary>
        public static Func<T, V> Getter<T, V>(string field)
        {
            var fi = AccessTools.Field(typeof(T), field);
            if (fi == null) return null;
            ProbeOnce();
            if (EmitAvailable)
            {
                try { return BuildEmitGetter<T, V>(fi); }
                catch (Exception ex)
                {
                    EmitAvailable = false;
                    ProbeError = ex.GetType().Name + ": " + ex.Message;
                }
            }
            // The object from GetValue is cast to V at call time, so a mismatched V throws
            // InvalidCastException there.
            return instance => (V)fi.GetValue(instance);
        }

        /// <summary>
        /// Exists only as the probe target; its private field mirrors the kind of field the
        /// accessors are built for.
        /// </summary>
        private sealed class EmitProbe
        {
            private int _value;
            public int Value { get { return _value; } }
        }
    }
}
