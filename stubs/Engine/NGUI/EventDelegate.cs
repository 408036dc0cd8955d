// Stand-in for NGUI's EventDelegate (the UI kit is not here), written from this project's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A call to a method of a MonoBehaviour (found by name, with an argument per parameter) or to a
/// plain callback.
/// </summary>
[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [Serializable]
    public class Parameter
    {
        public object value;

        public Parameter()
        {
        }

        public Parameter(object value)
        {
            this.value = value;
        }
    }

    public MonoBehaviour target;
    public string methodName;
    public Parameter[] parameters = new Parameter[0];

    private Callback callback;
    private MethodInfo method;

    public EventDelegate(Callback call)
    {
        callback = call;
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        this.target = target;
        this.methodName = methodName;
        for (Type t = target != null ? target.GetType() : null; t != null && method == null; t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name == methodName)
                {
                    method = m;
                    break;
                }
            }
        }
        if (method == null)
            return;
        parameters = new Parameter[method.GetParameters().Length];
        for (int i = 0; i < parameters.Length; i++)
            parameters[i] = new Parameter();
    }

    /// <summary>
    /// Calls the callback or the method with the parameters' values. A method that returns an
    /// IEnumerator runs as a coroutine on its target. Returns false when there is nothing to call.
    /// </summary>
    public bool Execute()
    {
        if (callback != null)
        {
            callback();
            return true;
        }
        if (method == null || target == null)
            return false;
        ParameterInfo[] infos = method.GetParameters();
        object[] args = new object[infos.Length];
        for (int i = 0; i < infos.Length; i++)
        {
            Type type = infos[i].ParameterType;
            object value = (i < parameters.Length && parameters[i] != null) ? parameters[i].value : null;
            if (value == null && infos[i].HasDefaultValue)
                value = infos[i].DefaultValue;
            else if (value != null && !type.IsInstanceOfType(value) && value is IConvertible)
                value = Convert.ChangeType(value, type);
            else if (value == null && type.IsValueType)
                value = Activator.CreateInstance(type);
            args[i] = value;
        }
        object result = method.Invoke(target, args);
        if (result is IEnumerator routine)
            target.StartCoroutine(routine);
        return true;
    }

    /// <summary>Adds the delegate to the list unless that same delegate is already there.</summary>
    public static void Add(List<EventDelegate> list, EventDelegate del)
    {
        if (list != null && del != null && !list.Contains(del))
            list.Add(del);
    }

    /// <summary>Runs every delegate of the list in order; the list may change while it runs.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
            return;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] != null)
                list[i].Execute();
        }
    }
}
