// Starts the scene and runs a frame for each line of standard input. A line names the keys held in
// that frame (KeyCode names, apart by spaces) and may set the mouse movement with mouse=DX,DY.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

var scene = new Scene();
scene.Load();

var frame = 0;
string line;
while ((line = System.Console.ReadLine()) != null)
{
    var held = new List<KeyCode>();
    var mouse = Vector2.zero;
    foreach (var token in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
    {
        if (token.StartsWith("mouse="))
        {
            var xy = token.Substring(6).Split(',');
            mouse = new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
        }
        else held.Add(Enum.Parse<KeyCode>(token));
    }

    System.Console.WriteLine("frame " + ++frame);
    scene.Frame(held, mouse);
}

scene.Quit();
