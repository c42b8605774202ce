/*
 * Regenerates CMake build files for a tree of numbered problem folders. Main takes as root the
 * first argument that names a directory already holding CMakeLists.txt, falling back to the
 * current directory. It writes a CMakeLists.txt into each immediate subdirectory whose name is all
 * digits, then rewrites the root file from a fixed template plus one add_subdirectory line per
 * such folder. Existing files are overwritten without being read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CMakeGen
{
    class Program
    {
        private static readonly string CMakeFileName = "CMakeLists.txt";
        /// <summary>
        /// Every occurrence in FileCMake is replaced by the folder name; for folder "1001" the
        /// result contains add_executable (1001 "1001.c").
        /// </summary>
        private static readonly string Placeholder = "@@@@";

        private static readonly string FileCMake = 
@"# CMakeList.txt : CMake project for @@@@, include source and define
# project specific logic here.

add_executable (@@@@ ""@@@@.c"")

if (CMAKE_VERSION VERSION_GREATER_EQUAL 3.21)
  set_property(TARGET @@@@ PROPERTY C_STANDARD 17)
endif()
";

        private static readonly string FileCMakeProject = 
@"# CMakeList.txt : Top-level CMake project file, do global configuration
# and include sub-projects here.

cmake_minimum_required (VERSION 3.8)

# Enable Hot Reload for MSVC compilers if supported.
if (POLICY CMP0141)
  cmake_policy(SET CMP0141 NEW)
  set(CMAKE_MSVC_DEBUG_INFORMATION_FORMAT ""$<IF:$<AND:$<C_COMPILER_ID:MSVC>,$<CXX_COMPILER_ID:MSVC>>,$<$<CONFIG:Debug,RelWithDebInfo>:EditAndContinue>,$<$<CONFIG:Debug,RelWithDebInfo>:ProgramDatabase>>"")
endif()

add_compile_definitions(_CRT_SECURE_NO_WARNINGS)

project (""UriOnlineJudge"")

# Include sub-projects.
";

        /// <summary>
        /// Both conditions must hold: a directory without its own CMakeLists.txt is rejected, so
        /// the root must already be a CMake project.
        /// </summary>
        private static bool IsValidDir(string path)
        {
            if (Directory.Exists(path)
                && File.Exists(Path.Combine(path, CMakeFileName)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Arguments are checked in order and the first valid one wins; later ones are ignored.
        /// </summary>
        private static string GetDirFromArgs(string[] args)
        {
            foreach(var arg in args)
            {
                if (IsValidDir(arg))
                {
                    return arg;
                }
            }

            var curr = Directory.GetCurrentDirectory();
            if (!IsValidDir(curr))
            {
                throw new ApplicationException(
                    "Neither the current directory nor one of the parameters is a CMake project.");
            }

            return curr;
        }

        /// <summary>
        /// Only ASCII '0'..'9' pass, so "1001" is true and "1001a" false; an empty string returns
        /// true because the loop never runs.
        /// </summary>
        private static bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }

        private static bool IsValidCMakeSubdir(string dir)
        {
            return IsDigitsOnly(Path.GetFileName(dir));
        }

        static void Main(string[] args)
        {
            try
            {
                var dir = GetDirFromArgs(args);
                // The order returned here sets the order of the add_subdirectory lines in the root
                // file.
                var subs = Directory.GetDirectories(dir);
                var list = new List<string>();

                foreach (var sub in subs)
                {
                    if (IsValidCMakeSubdir(sub))
                    {
                        var problemId = Path.GetFileName(sub);
                        list.Add(problemId);

                        File.WriteAllText(Path.Combine(sub, CMakeFileName),
                            FileCMake.Replace(Placeholder, problemId));
                    }
                }

                // The template ends in a newline, so each appended line starts on its own line
                // after the sub-projects comment.
                var out_ = new StringBuilder(FileCMakeProject);                
                foreach (var problemId in list)
                {
                    out_.AppendLine($"add_subdirectory (\"{problemId}\")");
                }

                // The root file is written last, so if a subfolder write throws, it is left as it
                // was.
                File.WriteAllText(Path.Combine(dir, CMakeFileName), out_.ToString());
            }
            catch (Exception ex)
            {
                // The message is printed and the exit code set to 1, so a failure shows to callers.
                Console.WriteLine($"ERROR: {ex.Message}");
                Environment.ExitCode = 1;
            }
        }
    }
}
