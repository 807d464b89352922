/*
 * Writes tagged log lines to the console, with a level prefix for each kind of line (DBG, INF,
 * WRN, EX). Each level method first caps its message with fixString and gets the tag from getTag,
 * then formats the line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SyreTor
{
    static class Logger
    {
        /// <summary>
        /// Fix a string to have at most 256 bytes. Concatenate ... if it was the case
        /// </summary>
        /// <param name="log"></param>
        public static void fixString (ref string log) {
           // This counts characters, not bytes. A 300-character message keeps its first 256
           // characters plus "...", 259 in all.
           if (log.Length > 256) {
              log = log.Remove(256)+"...";
           }
        }

        private static string getTag (object sender) {
           string tag;
           // A string sender is used as the tag itself; any other sender gives its runtime type
           // name, so sender must not be null.
           if (sender is string)
              tag = sender as string;
           else
              tag = sender.GetType().Name;
           return tag;
        }

        /// <summary>
        /// Trace messages are discarded.
        /// </summary>
        public static void Trace(object sender, string trace)
        {
        }

        public static void Debug(object sender, string debug)
        {
            fixString(ref debug);
            Console.WriteLine("DBG|{0}|{1}", getTag(sender), debug);
        }

        public static void Info(object sender, string info)
        {
            fixString(ref info);
            Console.WriteLine("INF|{0}|{1}", getTag(sender), info);
        }

        public static void Warning(object sender, string warning)
        {
            fixString(ref warning);
            Console.WriteLine("WRN|{0}|{1}", getTag(sender), warning);
        }

        public static void Exception(object sender, string info, Exception ex)
        {
            // Only info is capped; the exception's own text is printed in full.
            fixString(ref info);
            Console.WriteLine("EX|{0}|{1}|{2}", getTag(sender), info, ex);
        }
    }
}
