// Starts the app as Unity's player does: one scene, Start, then a frame, the screen and one typed line at a time.
using System;
using System.Diagnostics;

var scene=new Scene();
scene.Start();
var clock=Stopwatch.StartNew();
while (true) {
	scene.Frame((float)clock.Elapsed.TotalSeconds);
	// Restarted after each frame, so the next deltaTime includes the wait for typing.
	clock.Restart();
	Console.WriteLine(scene.Show());
	string line=Console.ReadLine();
	if (line==null) break;
	scene.Enter(line);
}
