// Plain stand-in of the Android host: the screen. Every page shown, dialog, toast and URI opened
// is one printed line; dialogs take their answers from a queue.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.Platform.Android
{
    public static class Screen
    {
        // Every line printed so far. Lock on it to read it while the app runs.
        public static readonly List<string> Lines = new List<string>();

        // Answers for the next dialogs, in order: a button's text, or a prompt's text.
        public static readonly Queue<string> Answers = new Queue<string>();

        public static void Print(string line)
        {
            lock (Lines)
            {
                Lines.Add(line);
                Console.WriteLine(line);
            }
        }

        internal static bool TryTakeAnswer(out string answer)
        {
            lock (Answers)
            {
                if (Answers.Count > 0)
                {
                    answer = Answers.Dequeue();
                    return true;
                }
            }
            answer = null;
            return false;
        }
    }
}
