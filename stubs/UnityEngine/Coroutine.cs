// Stands in for UnityEngine.Coroutine: resumed after Update, by the frame clock for WaitForSeconds, else the next frame.
using System;
using System.Collections;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        private readonly MonoBehaviour _owner;
        private readonly IEnumerator _routine;
        private float _resumeAt;
        private int _frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _routine = routine;
            Engine.Coroutines.Add(this);
            MoveNext();
        }

        internal void Resume()
        {
            if (_owner == null || !_owner.gameObject.activeInHierarchy)
            {
                Engine.Coroutines.Remove(this);
            }
            else if (Engine.Frame > _frame && Time.time >= _resumeAt)
            {
                MoveNext();
            }
        }

        private void MoveNext()
        {
            _frame = Engine.Frame;
            bool more;
            try
            {
                more = _routine.MoveNext();
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
                more = false;
            }
            if (!more)
            {
                Engine.Coroutines.Remove(this);
                return;
            }
            // Only WaitForSeconds delays the resume here. Any other yielded value, even another
            // Coroutine, waits just one frame, whereas Unity waits for that coroutine to finish.
            var wait = _routine.Current as WaitForSeconds;
            _resumeAt = wait == null ? 0 : Time.time + wait.Seconds;
        }
    }
}
