/*
 * Runs a coroutine so that an exception thrown in it, or in any IEnumerator it yields, is passed
 * to done, which gets null on normal completion. Nested IEnumerators are kept on a stack and
 * stepped by hand inside one Unity coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Valroren.Utils
{
    public static class CoroutineUtils
    {
        public static Coroutine StartThrowingCoroutine(this MonoBehaviour owner, IEnumerator enumerator, Action<Exception> done)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }
            if (enumerator == null)
            {
                throw new ArgumentNullException("enumerator");
            }

            return owner.StartCoroutine(RunThrowing(enumerator, done));
        }

        private static IEnumerator RunThrowing(IEnumerator enumerator, Action<Exception> done)
        {
            Stack<IEnumerator> stack = new Stack<IEnumerator>();
            stack.Push(enumerator);

            while (stack.Count > 0)
            {
                IEnumerator current = stack.Peek();
                object yielded;
                // C# forbids yield return inside a try that has a catch, so the step runs in the
                // try and its value is yielded afterwards.
                try
                {
                    if (!current.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    yielded = current.Current;
                }
                catch (Exception exception)
                {
                    if (done != null)
                    {
                        done(exception);
                    }
                    yield break;
                }

                IEnumerator nested = yielded as IEnumerator;
                // CustomYieldInstruction also implements IEnumerator but is left for Unity to wait
                // on; when a nested enumerator ends, its parent resumes in the same frame.
                if (nested != null && !(yielded is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }

                yield return yielded;
            }

            if (done != null)
            {
                done(null);
            }
        }
    }
}
