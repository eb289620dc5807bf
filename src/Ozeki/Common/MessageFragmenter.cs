/*
 * Cuts a string into consecutive pieces of random length from 10 to 34 characters, the last taking
 * whatever remains, so joining them in order rebuilds the message.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.Common
{
    internal class MessageFragmenter
    {
        public static List<string> FragmentMessage(string message)
        {
            Random random = new Random();
            int j = 0;
            int charactersRead = 0;
            List<string> fragments = new List<string>();
            // An empty message never enters the loop and yields an empty list.
            while (j != message.Length)
            {
                int numberOfCharacters = random.Next(10, 35);

                // Example: for a 50-character message, draws of 20 then 30 give pieces of 20 and
                // 30, since 20 plus 30 reaches the length.
                if ((message.Length < (charactersRead + numberOfCharacters)) || (message.Length == (charactersRead + numberOfCharacters)))
                {
                    fragments.Add(message.Substring(charactersRead, message.Length - charactersRead));
                    j = message.Length;
                }
                else if (message.Length > (charactersRead + numberOfCharacters))
                {
                    fragments.Add(message.Substring(charactersRead, numberOfCharacters));
                    j = j + numberOfCharacters;
                    charactersRead = charactersRead + numberOfCharacters;
                }
            }

            return fragments;
        }
    }
}
