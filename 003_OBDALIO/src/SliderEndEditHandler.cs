/*
 * Raises OnEndEdit when the pointer is released over the slider. Each press records the slider's
 * current value in OldValue, so listeners can compare it against the final value.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;


[RequireComponent(typeof(Slider))]
public class SliderEndEditHandler : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
{
    public UnityEvent OnEndEdit;

    public Slider Slider;

    public float OldValue;


    void Awake()
    {
        // The Slider is fetched in Awake so Start and the pointer handlers can rely on it.
        Slider = GetComponent<Slider>();
    }


    void Start()
    {
        OldValue = Slider.value;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        OldValue = Slider.value;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        OnEndEdit.Invoke();
    }

}
