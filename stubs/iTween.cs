// Stand-in for the iTween animation library: MoveTo puts the object at its destination at once.
using System;
using System.Collections;
using UnityEngine;

public static class iTween
{
    public static Hashtable Hash(params object[] args)
    {
        Hashtable hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
            hash[args[i]] = args[i + 1];
        return hash;
    }

    /// <summary>
    /// Keys other than islocal, x, y and z, such as time or oncomplete, are ignored.
    /// </summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        bool local = args.ContainsKey("islocal") && (bool)args["islocal"];
        Vector3 position = local ? target.transform.localPosition : target.transform.position;
        if (args.ContainsKey("x"))
            position.x = Convert.ToSingle(args["x"]);
        if (args.ContainsKey("y"))
            position.y = Convert.ToSingle(args["y"]);
        if (args.ContainsKey("z"))
            position.z = Convert.ToSingle(args["z"]);
        if (local)
            target.transform.localPosition = position;
        else
            target.transform.position = position;
    }
}
