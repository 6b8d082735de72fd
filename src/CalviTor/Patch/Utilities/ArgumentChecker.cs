/*
 * Looks for the first command-line argument starting with a parameter name and compares its value
 * with an expected string.
 */
using System;
using UnityEngine;

namespace CalviTor.Patch.Utilities
{
    public static class ArgumentChecker
    {
        public static bool IsLaunchedWithCorrectParameter(string parameter, string expectedValue)
        {
            foreach (var arg in Environment.GetCommandLineArgs())
            {
                if (arg.StartsWith(parameter))
                {
                    // Only the first match counts: for parameter "-mode", "-mode=dev" becomes
                    // "dev".
                    return arg.Replace(parameter + "=", "") == expectedValue;
                }
            }

            return false;
        }
    }
}
