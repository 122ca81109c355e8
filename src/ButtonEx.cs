/*
 * Extends the UI Button so that pointer down, up and click each play the matching sound entries
 * and raise extra UnityEvents carrying the PointerEventData. Every pointer handler first calls the
 * base Button handler, then does its own work only while the button is active and interactable.
 * Pointer-down shrinks the transform and saves the old scale in _upScale, and pointer-up restores
 * it. Sound entries are played through AudioManager.Instance, with a coroutine used when an entry
 * has a delay.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("UI/ButtonEx")]
public class ButtonEx : Button
{
    /// <summary>
    /// Controls only the three sound paths; the push-down scaling and the onDown/onUp events run
    /// whatever its value.
    /// </summary>
    public bool showCriEffect = true;

    /// <summary>
    /// One sound entry. type picks which pointer event plays it, and an entry with an empty cueName
    /// is skipped by OnButtonDown, OnButtonUp and OnButtonClick.
    /// </summary>
    [Serializable]
    public class CriEffect
    {
        public Type type;
        public string cueName;

        /// <summary>
        /// When set, Play stops stopCueName first, or cueName itself when stopCueName is empty.
        /// </summary>
        public bool stopFirst;
        public string stopCueName;

        public bool option = false;

        public float soundVolume = 1.0f;

        /// <summary>
        /// Seconds to wait before playing; zero or less plays at once.
        /// </summary>
        public float delayTime = 0.0f;

        public bool lowLatency = false;
    }

    public CriEffect[] criEffects = new CriEffect[0];








    public bool pushDownAnim = true;
    public float pushDownScale = 0.85f;

    // The scale the button had when it was pushed down, given back on release.
    private Vector3? _upScale;

    [Serializable]
    public class ButtonPointerDownEvent : UnityEvent<PointerEventData> { }


    [Serializable]
    public class ButtonPointerUpEvent : UnityEvent<PointerEventData> { }

    protected ButtonEx() { }



    [SerializeField]
    private ButtonPointerDownEvent _onDown = new ButtonPointerDownEvent();

    [SerializeField]
    private ButtonPointerUpEvent _onUp = new ButtonPointerUpEvent();



    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);

        if (!IsActive() || !IsInteractable())
            return;

        if (showCriEffect)
            OnButtonDown();
        if (pushDownAnim)
        {
            // The scale is saved before shrinking. A (1,1,1) transform with the default 0.85
            // becomes (0.85,0.85,0.85) and returns to (1,1,1) on release.
            _upScale = transform.localScale;
            transform.localScale = _upScale.Value * pushDownScale;
        }

        _onDown.Invoke(eventData);
    }

    public void OnButtonDown()
    {
        foreach (CriEffect effect in criEffects)
        {
            if (String.IsNullOrEmpty(effect.cueName))
                continue;
            if (effect.type == Type.DOWN)
            {
                Play(effect);
            }
        }
    }





    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);

        if (!IsActive() || !IsInteractable())
            return;

        if (showCriEffect)
            OnButtonUp();
        // Restores only when a push-down scale was saved, then clears it so a later release does
        // not apply it again.
        if (_upScale.HasValue)
        {
            transform.localScale = _upScale.Value;
            _upScale = null;
        }

        _onUp.Invoke(eventData);
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);

        if (!IsActive() || !IsInteractable())
            return;

        if (showCriEffect)
            OnButtonClick();
    }



    public void OnButtonUp()
    {
        foreach (CriEffect effect in criEffects)
        {
            if (String.IsNullOrEmpty(effect.cueName))
                continue;
            if (effect.type == Type.UP)
            {
                Play(effect);
            }
        }
    }

    public void OnButtonClick()
    {

        foreach (CriEffect effect in criEffects)
        {
            if (String.IsNullOrEmpty(effect.cueName))
                continue;
            if (effect.type == Type.Click)
            {
                Play(effect);
            }
        }
    }



    public ButtonPointerDownEvent onDown
    {
        get { return _onDown; }
        set { _onDown = value; }
    }

    public ButtonPointerUpEvent onUp
    {
        get { return _onUp; }
        set { _onUp = value; }
    }

    /// <summary>
    /// Grows the array by one, copies the old entries and appends a DOWN entry with an empty cue
    /// name, which stays silent until a name is set.
    /// </summary>
    public CriEffect AddCriEffect()
    {
        var newCues = new CriEffect[criEffects.Length + 1];
        criEffects.CopyTo(newCues, 0);
        criEffects = newCues;

        var effect = new CriEffect();
        criEffects[criEffects.Length - 1] = effect;
        effect.type = Type.DOWN;
        effect.cueName = "";

        return effect;
    }

    /// <summary>
    /// idx must be a valid index. With three entries and idx 1, the first copy takes entry 0 and
    /// the second moves entry 2 into slot 1.
    /// </summary>
    public void RemoveCriEffect(int idx)
    {
        var newCues = new CriEffect[criEffects.Length - 1];
        Array.Copy(criEffects, 0, newCues, 0, idx);
        Array.Copy(criEffects, idx + 1, newCues, idx, criEffects.Length - idx - 1);
        criEffects = newCues;
    }

    /// <summary>
    /// Swaps with the previous entry, so idx must be at least 1.
    /// </summary>
    public void MoveForwardCriEffect(int idx)
    {
        var tmp = criEffects[idx];
        criEffects[idx] = criEffects[idx - 1];
        criEffects[idx - 1] = tmp;
    }

    /// <summary>
    /// Swaps with the next entry, so idx must be at most Length - 2.
    /// </summary>
    public void MoveBackwardCriEffect(int idx)
    {
        var tmp = criEffects[idx];
        criEffects[idx] = criEffects[idx + 1];
        criEffects[idx + 1] = tmp;
    }

    public void Play(CriEffect criEffect, bool isDelay = true)
    {
        // Both operands are evaluated. A positive delay defers to PlayDelay, which calls back with
        // isDelay false so the entry is not delayed a second time.
        if (criEffect.delayTime > 0 & isDelay)
        {
            StartCoroutine(PlayDelay(criEffect));
            return;
        }

        if (criEffect.stopFirst)
        {
            var name = String.IsNullOrEmpty(criEffect.stopCueName) ? criEffect.cueName : criEffect.stopCueName;
            AudioManager.Instance.Stop(name);
        }

        AudioManager.Instance.Play(criEffect.cueName, criEffect.soundVolume, false, criEffect.lowLatency);
    }

    public IEnumerator PlayDelay(CriEffect criEffect)
    {
        yield return new WaitForSeconds(criEffect.delayTime);
        Play(criEffect, false);
    }

    public enum Type
    {
        DOWN,
        UP,
        Click
    }
}
