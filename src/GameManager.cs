using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

/// <summary>
/// Holds the local user and config, runs the tasks in order on one worker thread, and runs what
/// the tasks ask for on the main thread.
/// </summary>
public class GameManager : MonoBehaviour
{
    public const int MAX_TRY = 2;
    private const int RETRY_DELAY_MS = 200;

    private static GameManager instance;
    /// <summary>
    /// Null when none is in the scene; set in Awake.
    /// </summary>
    public static GameManager Instance { get { return instance; } }

    private pi_user user;
    public pi_user User { get { return user; } }

    private pi_config config;
    public pi_config Config { get { return config; } }

    public string PersistenteDataPath
    {
        get { return Application.persistentDataPath + SaveManager.LOCAL_DB; }
    }

    /// <summary>
    /// A temporary folder of its own, with a trailing slash.
    /// </summary>
    public string TemporaryDataPath
    {
        get
        {
            string dir = Application.persistentDataPath + "/Temp/";
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    private readonly List<Task> tasks = new List<Task>();
    private readonly Queue<Action> mainThreadActions = new Queue<Action>();
    private Thread worker;
    private bool running;

    private void Awake()
    {
        instance = this;
        config = new pi_config("config");
        config.LoadConfig();
        user = new pi_user(0, config.Pref.LastLogin, string.Empty, string.Empty, true);

        running = true;
        worker = new Thread(RunTasks);
        worker.IsBackground = true;
        worker.Start();
    }

    private void OnDestroy()
    {
        lock (tasks)
        {
            running = false;
            Monitor.PulseAll(tasks);
        }
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Queues a task. replaceSameType cancels the queued tasks of the same type not yet running.
    /// </summary>
    public void AddNewTask(Task task, bool replaceSameType = false)
    {
        lock (tasks)
        {
            if (replaceSameType)
            {
                foreach (Task queued in tasks.Where(t => t.TaskType == task.TaskType).ToList())
                {
                    queued.IsCanceled = true;
                    tasks.Remove(queued);
                }
            }
            tasks.Add(task);
            Monitor.PulseAll(tasks);
        }
    }

    /// <summary>
    /// Worker loop: each task is tried until it connects, at most MAX_TRY + 1 times.
    /// </summary>
    private void RunTasks()
    {
        while (true)
        {
            Task task;
            lock (tasks)
            {
                while (running && tasks.Count == 0)
                {
                    Monitor.Wait(tasks);
                }
                if (!running)
                {
                    return;
                }
                task = tasks[0];
                tasks.RemoveAt(0);
            }

            try
            {
                while (!task.Execute())
                {
                    if (task.TryCount == MAX_TRY)
                    {
                        task.IsCanceled = true;
                        break;
                    }
                    task.TryCount++;
                    task.LastTimeTry = DateTime.Now;
                    Thread.Sleep(RETRY_DELAY_MS);
                }
            }
            catch (Exception ex)
            {
                task.IsCanceled = true;
                Debug.LogException(ex);
            }
        }
    }

    /// <summary>
    /// Runs the method on the main thread, in the next Update.
    /// </summary>
    public void CallMethod(Action method)
    {
        lock (mainThreadActions)
        {
            mainThreadActions.Enqueue(method);
        }
    }

    /// <summary>
    /// Gives the server's response to every refresher, on the main thread.
    /// </summary>
    public void MessageRefresh(ServerResponse msg)
    {
        CallMethod(() =>
        {
            foreach (IRefresher refresher in GetRefreshers())
            {
                refresher.GetServerResponse(msg);
            }
        });
    }

    /// <summary>
    /// Gives the changed object to every refresher, then refreshes them all, on the main thread.
    /// </summary>
    public void ObjectRefreshSet(object obj)
    {
        CallMethod(() =>
        {
            IRefresher[] refreshers = GetRefreshers();
            foreach (IRefresher refresher in refreshers)
            {
                refresher.RefreshObject(obj);
            }
            foreach (IRefresher refresher in refreshers)
            {
                refresher.RefreshAll();
            }
        });
    }

    private static IRefresher[] GetRefreshers()
    {
        return FindObjectsOfType<MonoBehaviour>().OfType<IRefresher>().ToArray();
    }

    private void Update()
    {
        Action[] actions;
        lock (mainThreadActions)
        {
            actions = mainThreadActions.ToArray();
            mainThreadActions.Clear();
        }
        foreach (Action action in actions)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
