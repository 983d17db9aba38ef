// Stand-in for Unity's coroutines, yield instructions, AsyncOperation and MonoBehaviour.Invoke; the frame loop (Host) runs them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
namespace UnityEngine
{
    public class YieldInstruction {}

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();   // nested IEnumerators run inside
        internal object m_Wait;
        internal int m_WaitFrame;
        internal double m_WaitUntil;
        internal bool m_Done;

        internal Coroutine() {}
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction {}

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;

        // An operation with nothing left to do; scene loads use the internal one.
        public AsyncOperation() : this(true) {}

        internal AsyncOperation(bool done)
        {
            m_IsDone = done;
            m_Progress = done ? 1f : 0f;
            allowSceneActivation = true;
        }

        /// <summary>
        /// This stub exposes only progress and allowSceneActivation. Unity's AsyncOperation also
        /// has isDone, priority and a completed event.
        /// </summary>
        public float progress { get { return m_Progress; } }
        public bool allowSceneActivation { get; set; }
    }

    internal static class Coroutines
    {
        sealed class InvokeCall
        {
            public MonoBehaviour owner;
            public string methodName;
            public double due;
            public float repeatRate;
            public bool cancelled;
        }

        static readonly List<Coroutine> s_All = new List<Coroutine>();
        static readonly List<InvokeCall> s_Invokes = new List<InvokeCall>();

        // Runs the routine at once up to its first yield, like Unity.
        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (owner.m_Destroyed || !owner.m_GameObject.m_ActiveInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.m_Owner = owner;
            co.m_Routine = routine;
            co.m_MethodName = methodName;
            co.m_Stack.Push(routine);
            s_All.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0)
                {
                    Finish(co);
                    return;
                }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.m_Done)
                    return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator)
                {
                    co.m_Stack.Push((IEnumerator)current);
                    continue;
                }
                co.m_Wait = current;
                co.m_WaitFrame = Time.frameCount;
                if (current is WaitForSeconds)
                    co.m_WaitUntil = Time.timeAsDouble + ((WaitForSeconds)current).m_Seconds;
                return;
            }
        }

        // A coroutine waiting on this one resumes at once.
        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            foreach (Coroutine waiter in s_All.ToArray())
                if (!waiter.m_Done && waiter.m_Wait == co)
                    Step(waiter);
        }

        // After Update: due Invokes, then coroutines waiting on null, WaitForSeconds, AsyncOperation or a Coroutine.
        public static void RunUpdatePhase()
        {
            foreach (InvokeCall call in s_Invokes.ToArray())
            {
                if (call.cancelled || call.owner.m_Destroyed)
                {
                    call.cancelled = true;
                    continue;
                }
                if (Time.timeAsDouble < call.due)
                    continue;
                if (call.repeatRate > 0f)
                    call.due += call.repeatRate;
                else
                    call.cancelled = true;
                MethodInfo m = ScriptInfo.FindMethod(call.owner.GetType(), call.methodName, null);
                // A name with no matching parameterless method is skipped silently here. Unity
                // logs an error that the invoked method couldn't be called.
                if (m != null && m.GetParameters().Length == 0)
                    Host.Call(call.owner, m, null);
            }
            int frame = Time.frameCount;
            foreach (Coroutine co in s_All.ToArray())
            {
                if (co.m_Done || co.m_WaitFrame >= frame || co.m_Wait is WaitForEndOfFrame)
                    continue;
                if (co.m_Wait is WaitForSeconds && Time.timeAsDouble < co.m_WaitUntil)
                    continue;
                if (co.m_Wait is AsyncOperation && !((AsyncOperation)co.m_Wait).m_IsDone)
                    continue;
                if (co.m_Wait is Coroutine && !((Coroutine)co.m_Wait).m_Done)
                    continue;
                Step(co);
            }
        }

        // Those waiting at this point when the end of the frame comes (a new WaitForEndOfFrame waits for the next one).
        public static void RunEndOfFramePhase()
        {
            foreach (Coroutine co in s_All.ToArray())
                if (!co.m_Done && co.m_Wait is WaitForEndOfFrame)
                    Step(co);
        }

        public static void Stop(MonoBehaviour owner, Coroutine routine, IEnumerator enumerator, string methodName)
        {
            foreach (Coroutine co in s_All)
            {
                if (!ReferenceEquals(co.m_Owner, owner))
                    continue;
                if (ReferenceEquals(co, routine) || (enumerator != null && co.m_Routine == enumerator) || (methodName != null && co.m_MethodName == methodName))
                    co.m_Done = true;
            }
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_All)
                if (ReferenceEquals(co.m_Owner, owner))
                    co.m_Done = true;
        }

        public static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            InvokeCall call = new InvokeCall();
            call.owner = owner;
            call.methodName = methodName;
            call.due = Time.timeAsDouble + time;
            call.repeatRate = repeatRate;
            s_Invokes.Add(call);
        }

        public static void CancelInvoke(MonoBehaviour owner, string methodName)
        {
            foreach (InvokeCall call in s_Invokes)
                if (ReferenceEquals(call.owner, owner) && (methodName == null || call.methodName == methodName))
                    call.cancelled = true;
        }

        public static void Compact()
        {
            s_All.RemoveAll(co => co.m_Done);
            s_Invokes.RemoveAll(call => call.cancelled);
        }

        public static void Reset()
        {
            s_All.Clear();
            s_Invokes.Clear();
        }
    }
}
