using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Values;

namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// A step run after a state, waited on when PostProcess gives a routine.
    /// </summary>
    public abstract class FlowPostProcessor : ScriptableObject
    {
        protected abstract bool PostProcess(out IEnumerator postProcess);

        public IEnumerator Run()
        {
            if (PostProcess(out IEnumerator postProcess)) { yield return postProcess; }
        }
    }
}

namespace Rentetor.Tools.Tutorials.Flow
{
    using Rentetor.Tools.FSM;

    public class TutorialStateContext
    {
        public void RequestValidate() => _requested = true;

        // A request is used up by the check that follows it, whether that check passes or not.
        public bool TakeRequest()
        {
            bool requested = _requested;
            _requested = false;
            return requested;
        }

        private bool _requested;
    }

    public abstract class TutorialValidatorCondition : ScriptableObject
    {
        public abstract bool Evaluate();
        protected virtual void Activate(TutorialStateContext context) { }
        protected virtual void Deactivate(TutorialStateContext context) { }
        protected virtual void UpdateController(TutorialStateContext context) { }

        public void ActivateCondition(TutorialStateContext context) => Activate(context);
        public void DeactivateCondition(TutorialStateContext context) => Deactivate(context);
        public void UpdateCondition(TutorialStateContext context) => UpdateController(context);
    }

    /// <summary>
    /// A condition on a value: a change of it since activation, the player's pick, requests validation.
    /// </summary>
    public abstract class ATutorialReferenceCondition<T, TRef> : TutorialValidatorCondition where TRef : Value<T>
    {
        public override bool Evaluate() => Evaluate(_reference.GetValue);
        protected abstract bool Evaluate(T value);

        protected override void Activate(TutorialStateContext context) => _seen = _reference.GetValue;

        protected override void UpdateController(TutorialStateContext context)
        {
            T value = _reference.GetValue;
            if (EqualityComparer<T>.Default.Equals(value, _seen)) { return; }
            _seen = value;
            context.RequestValidate();
        }

        [SerializeField] private TRef _reference = default;
        private T _seen;
    }

    public abstract class TutorialReferenceCondition<T, TRef> : ATutorialReferenceCondition<T, TRef> where TRef : Value<T>
    {
        protected override bool Evaluate(T value) => EqualityComparer<T>.Default.Equals(value, _value);

        [SerializeField] private T _value = default;
    }

    /// <summary>
    /// Waits until validation was requested and its condition holds, then runs its post-processors.
    /// </summary>
    public class TutorialState : ScriptableObject
    {
        public IEnumerator Run()
        {
            if (_condition != null)
            {
                var context = new TutorialStateContext();
                _condition.ActivateCondition(context);
                while (true)
                {
                    _condition.UpdateCondition(context);
                    if (context.TakeRequest() && _condition.Evaluate()) { break; }
                    yield return null;
                }
                _condition.DeactivateCondition(context);
            }
            foreach (FlowPostProcessor postProcessor in _postProcessors) { yield return postProcessor.Run(); }
        }

        [SerializeField] private TutorialValidatorCondition _condition = default;
        [SerializeField] private List<FlowPostProcessor> _postProcessors = default;
    }

    /// <summary>
    /// The tutorial's start: runs its states in order from Unity's Start.
    /// </summary>
    public class TutorialFlow : MonoBehaviour
    {
        public bool IsDone { get; private set; }

        private IEnumerator Start()
        {
            foreach (TutorialState state in _states) { yield return state.Run(); }
            IsDone = true;
        }

        [SerializeField] private List<TutorialState> _states = default;
    }
}
