using System;
using System.IO;
using System.Reflection;
using LucillesJourney.Core;
using LucillesJourney.Player;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LucillesJourney.Tests
{
    /// <summary>
    /// One game as the Player starts it, in a fresh data folder: the game's static state is set
    /// back as a new process would have it, then the host boots the stand-in.
    /// </summary>
    public sealed class Game : IDisposable
    {
        public readonly StringWriter Output = new StringWriter();
        public readonly PlayerHost Host;
        public readonly string DataPath;

        public Game(string dataPath = null, RuntimePlatform platform = RuntimePlatform.LinuxPlayer, bool boot = true)
        {
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "lj-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Engine.DataPath = DataPath;
            Engine.Platform = platform;
            ResetStatics();
            Host = new PlayerHost(Output);
            if (boot) Host.Boot();
        }

        /// <summary>Runs Player commands, one a line.</summary>
        public Game Do(params string[] commands)
        {
            foreach (string c in commands) Host.Run(c);
            return this;
        }

        public string Screen() => Host.Screen();

        public static GameManager Manager => GameManager.Instance;

        /// <summary>Value-type statics as their initializers first set them (.NET runs a type initializer only once).</summary>
        private static readonly System.Collections.Generic.Dictionary<FieldInfo, object> FirstValues = new System.Collections.Generic.Dictionary<FieldInfo, object>();

        private static void ResetStatics()
        {
            foreach (Type t in typeof(GameManager).Assembly.GetTypes())
            {
                if (t.IsGenericTypeDefinition) continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsLiteral || f.IsInitOnly) continue;
                    if (f.FieldType.IsValueType && !FirstValues.ContainsKey(f)) FirstValues[f] = f.GetValue(null);
                    f.SetValue(null, f.FieldType.IsValueType ? FirstValues[f] : null);
                }
                t.TypeInitializer?.Invoke(null, null);
            }
        }

        public void Dispose()
        {
            int exceptions = Engine.ExceptionCount;
            Exception last = Engine.LastException;
            Engine.Reset();
            Assert.True(exceptions == 0, "the game threw: " + last);
        }
    }
}
