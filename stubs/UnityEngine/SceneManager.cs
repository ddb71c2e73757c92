// Stand-in for the Unity engine, written for this project: asynchronous scene loading.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement;

public static class SceneManager
{
    internal static readonly List<AsyncOperation> s_Ops = new List<AsyncOperation>();

    // Progress rises to 0.9 over three frames, waits for allowSceneActivation, then the scene switches.
    public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
    {
        if (!EngineHost.HasScene(sceneBuildIndex))
        {
            Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded");
            return null;
        }
        var op = new AsyncOperation { m_Scene = sceneBuildIndex };
        s_Ops.Add(op);
        return op;
    }

    internal static void Tick()
    {
        foreach (var op in s_Ops.ToArray())
        {
            if (op.progress < 0.9f) op.progress = Math.Min(0.9f, op.progress + 0.3f);
            else if (op.allowSceneActivation)
            {
                s_Ops.Remove(op);
                EngineHost.LoadScene(op.m_Scene);
                op.Complete();
            }
        }
    }
}
