/*
 * Tests run the CMakeGen program in-process by invoking its entry point through reflection,
 * capturing what it prints, against fresh temporary folder trees. MakeDir builds each tree, InDir
 * switches the process-wide current directory around a call, and Run swaps Console.Out only for
 * the duration of the call. The checks read back the CMakeLists.txt files the program writes, or
 * the error it prints.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace CMakeGen.Tests
{
    // One class, so tests that change the current directory never run at the same time.
    public class ProgramTests
    {
        private static string Run(params string[] args)
        {
            var output = new StringWriter();
            var saved = Console.Out;
            Console.SetOut(output);
            try
            {
                // Main takes one string[] parameter, so args is wrapped in an object[]; passing
                // args directly would spread its strings as separate parameters.
                Assembly.Load("CMakeGen").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restored in finally so a throwing program does not leave later output going into
                // this writer.
                Console.SetOut(saved);
            }

            return output.ToString();
        }

        private static string MakeDir(params string[] subs)
        {
            // A random name under the temp folder gives each test its own tree; nothing here
            // deletes it afterwards.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            foreach (var sub in subs)
            {
                Directory.CreateDirectory(Path.Combine(dir, sub));
            }

            return dir;
        }

        private static string InDir(string dir, Func<string> action)
        {
            var saved = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            try
            {
                return action();
            }
            finally
            {
                // The current directory is shared by the whole process, so it is restored even if
                // the action throws.
                Directory.SetCurrentDirectory(saved);
            }
        }

        [Fact]
        public void WritesProblemScriptsAndTopLevelListIntoNamedFolder()
        {
            var dir = MakeDir("1001", "1002", "notes");
            File.WriteAllText(Path.Combine(dir, "CMakeLists.txt"), "");

            // The first argument is an empty folder without CMakeLists.txt, so only the second
            // qualifies; empty output means no error was printed.
            Assert.Equal("", Run(MakeDir(), dir));

            Assert.Contains("add_executable (1001 \"1001.c\")", File.ReadAllText(Path.Combine(dir, "1001", "CMakeLists.txt")));
            Assert.Contains("add_executable (1002 \"1002.c\")", File.ReadAllText(Path.Combine(dir, "1002", "CMakeLists.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "notes", "CMakeLists.txt")));
            var top = File.ReadAllText(Path.Combine(dir, "CMakeLists.txt"));
            Assert.StartsWith("# CMakeList.txt : Top-level CMake project file", top);
            Assert.Contains("add_subdirectory (\"1001\")", top);
            Assert.Contains("add_subdirectory (\"1002\")", top);
            Assert.DoesNotContain("notes", top);
        }

        [Fact]
        public void FallsBackToCurrentDirectory()
        {
            var dir = MakeDir("7");
            File.WriteAllText(Path.Combine(dir, "CMakeLists.txt"), "");

            // "missing" does not exist, so the files must come from the current directory, which
            // holds CMakeLists.txt.
            InDir(dir, () => Run("missing"));

            Assert.Contains("add_subdirectory (\"7\")", File.ReadAllText(Path.Combine(dir, "CMakeLists.txt")));
            Assert.True(File.Exists(Path.Combine(dir, "7", "CMakeLists.txt")));
        }

        [Fact]
        public void PrintsErrorWhenNothingQualifies()
        {
            // No CMakeLists.txt is created, so neither the argument nor the current directory
            // qualifies.
            var dir = MakeDir("1001");

            var output = InDir(dir, () => Run(dir));

            Assert.Equal("ERROR: Neither the current directory nor one of the parameters is a CMake project.",
                output.Trim());
            Assert.False(File.Exists(Path.Combine(dir, "CMakeLists.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "1001", "CMakeLists.txt")));
        }
    }
}
