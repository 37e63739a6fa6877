/*
 * Feeds each line of standard input to one scene and prints its reply.
 */
using System;

YakScene scene = new YakScene();
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.Write(scene.Run(line));
}
