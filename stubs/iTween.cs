// Stands in for iTween: moves an object, or hands a value to an "onupdate" method, linearly over "time" in the frames.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    private Hashtable _args;
    private string _kind;
    private float _elapsed;
    private float _done;
    private Vector3 _start;

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        for (var i = 0; i < args.Length; i += 2)
        {
            hash[args[i]] = args[i + 1];
        }
        return hash;
    }

    public static void MoveAdd(GameObject target, Hashtable args)
    {
        Launch(target, args, "add");
    }

    public static void MoveBy(GameObject target, Hashtable args)
    {
        Launch(target, args, "add");
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, "to");
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        Launch(target, args, "value");
    }

    private static void Launch(GameObject target, Hashtable args, string kind)
    {
        var tween = target.AddComponent<iTween>();
        tween._args = args;
        tween._kind = kind;
        tween._start = IsLocal(args) ? target.transform.localPosition : target.transform.position;
    }

    private static bool IsLocal(Hashtable args)
    {
        return args.ContainsKey("islocal") && (bool)args["islocal"];
    }

    private float Get(string key)
    {
        return _args.ContainsKey(key) ? Convert.ToSingle(_args[key]) : 0;
    }

    private void Update()
    {
        _elapsed += Time.deltaTime;
        var time = _args.ContainsKey("time") ? Get("time") : 1;
        // Progress is linear, and delay, easetype and oncomplete are ignored, whereas iTween eases
        // with easeOutExpo by default.
        var progress = time <= 0 ? 1 : Math.Min(1, _elapsed / time);
        if (_kind == "add")
        {
            var step = progress - _done;
            transform.position += new Vector3(Get("x") * step, Get("y") * step, Get("z") * step);
        }
        else if (_kind == "to")
        {
            // Only a "position" target is read here, while iTween also accepts separate x, y and z
            // keys.
            var target = (Vector3)_args["position"];
            var position = _start + (target - _start) * progress;
            if (IsLocal(_args))
            {
                transform.localPosition = position;
            }
            else
            {
                transform.position = position;
            }
        }
        else
        {
            SendMessage((string)_args["onupdate"], Get("from") + (Get("to") - Get("from")) * progress);
        }
        _done = progress;
        if (progress >= 1)
        {
            Destroy(this);
        }
    }
}
