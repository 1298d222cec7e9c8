// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (headless engine stand-in).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectRef;

        public GameObject gameObject { get { return gameObjectRef; } }

        public Transform transform { get { return gameObjectRef == null ? null : gameObjectRef.transform; } }

        public override string name
        {
            get { return gameObjectRef == null ? base.name : gameObjectRef.name; }
            set
            {
                if (gameObjectRef != null) gameObjectRef.name = value;
                else base.name = value;
            }
        }

        internal void SetNameSilently(string value)
        {
            base.name = value;
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public bool CompareTag(string t)
        {
            return gameObject.CompareTag(t);
        }

        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public bool TryGetComponent<T>(out T component) { return gameObject.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return gameObject.GetComponents(type); }
        public void GetComponents<T>(List<T> results) { gameObject.GetComponents(results); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type) { return gameObject.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(List<T> results) { gameObject.GetComponentsInChildren(results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { gameObject.GetComponentsInChildren(includeInactive, results); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return gameObject.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        public Component GetComponentInParent(Type type) { return gameObject.GetComponentInParent(type); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return gameObject.GetComponentsInParent<T>(includeInactive); }
        public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.BroadcastMessage(methodName, parameter, options); }
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                Engine.BehaviourEnabledChanged(this, value);
            }
        }

        internal void SetEnabledSilently(bool value)
        {
            enabledFlag = value;
        }

        public bool isActiveAndEnabled
        {
            get { return enabledFlag && gameObject != null && gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool onEnableCalled;

        /// <summary>
        /// This starts false here, while Unity's useGUILayout is true by default.
        /// </summary>
        public bool useGUILayout { get; set; }

        #region Coroutines
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                // Unity logs the same error and starts nothing. This stub also starts nothing, but
                // it returns a Coroutine object with no routine rather than null, so a caller's
                // null check will not catch the failure.
                return new Coroutine(this, null);
            }
            return Engine.Coroutines.Start(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var result = value == null ? Messages.Invoke(this, methodName) : Messages.Invoke(this, methodName, value);
            var routine = result as IEnumerator;
            if (routine == null) return null;
            var c = StartCoroutine(routine);
            c.methodName = methodName;
            return c;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.Coroutines.Stop(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Engine.Coroutines.Stop(this, routine);
        }

        public void StopCoroutine(string methodName)
        {
            Engine.Coroutines.Stop(this, methodName);
        }

        public void StopAllCoroutines()
        {
            Engine.Coroutines.StopAll(this);
        }
        #endregion

        #region Invoke
        public void Invoke(string methodName, float time)
        {
            InvokeRepeating(methodName, time, -1f);
        }

        /// <summary>
        /// Here a repeat rate of zero or below, negatives included, runs the method once. Unity's
        /// InvokeRepeating instead throws a UnityException for any rate at or below 0.00001 that is
        /// not exactly zero.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.Coroutines.Start(this, InvokeRoutine(methodName, time, repeatRate)).methodName = "__invoke__" + methodName;
        }

        IEnumerator InvokeRoutine(string methodName, float time, float repeatRate)
        {
            if (time > 0f) yield return new WaitForSeconds(time);
            else yield return null;
            while (true)
            {
                Messages.Invoke(this, methodName);
                if (repeatRate <= 0f) yield break;
                yield return new WaitForSeconds(repeatRate);
            }
        }

        public void CancelInvoke()
        {
            Engine.Coroutines.StopInvokes(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.Coroutines.StopInvokes(this, methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return Engine.Coroutines.IsRunning(this, "__invoke__" + methodName);
        }

        public bool IsInvoking()
        {
            return Engine.Coroutines.IsInvoking(this);
        }
        #endregion

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
