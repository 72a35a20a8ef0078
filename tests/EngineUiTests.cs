using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The UI stand-in's rules the app and host rely on: input focus and its events, clicks through the handler interfaces.
public class EngineUiTests
{
    [Fact]
    public void InputFocusIsExclusiveAndFiresEvents()
    {
        EngineRuntime.Reset();
        var a = new GameObject("a").AddComponent<InputField>();
        var b = new GameObject("b").AddComponent<TMP_InputField>();
        var log = new List<string>();
        a.onValueChanged.AddListener(s => log.Add("a changed " + s));
        a.onEndEdit.AddListener(s => log.Add("a end " + s));
        b.onSelect.AddListener(s => log.Add("b select"));
        b.onValueChanged.AddListener(s => log.Add("b changed " + s));

        a.ActivateInputField();
        a.text = "id";
        a.text = "id";                      // unchanged: no event
        b.ActivateInputField();             // takes the focus from a on the next frame: a ends its edit
        EngineRuntime.Step();
        b.characterLimit = 3;
        b.text = "secret";
        Assert.False(a.isFocused);
        Assert.True(b.isFocused);
        Assert.Equal("sec", b.text);
        Assert.Equal(new[] { "a changed id", "a end id", "b select", "b changed sec" }, log);

        b.interactable = false;
        b.DeactivateInputField();
        b.ActivateInputField();             // a field that is not interactable takes no focus
        EngineRuntime.Step();
        Assert.False(b.isFocused);
    }

    [Fact]
    public void PointerClicksReachButtonsTogglesAndTriggers()
    {
        EngineRuntime.Reset();
        var go = new GameObject("go");
        var button = go.AddComponent<Button>();
        var toggle = go.AddComponent<Toggle>();
        var trigger = go.AddComponent<EventTrigger>();
        int clicks = 0, downs = 0; bool? toggled = null;
        button.onClick.AddListener(() => clicks++);
        toggle.onValueChanged.AddListener(v => toggled = v);
        var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
        entry.callback.AddListener(d => downs++);
        trigger.triggers.Add(entry);

        var data = new PointerEventData(null);
        Assert.True(ExecuteEvents.Execute<IPointerDownHandler>(go, data, (h, d) => h.OnPointerDown((PointerEventData)d)));
        ExecuteEvents.Execute<IPointerClickHandler>(go, data, (h, d) => h.OnPointerClick((PointerEventData)d));
        Assert.Equal((1, 1, true), (clicks, downs, toggled.Value));

        button.interactable = false;
        go.SetActive(false);
        Assert.False(ExecuteEvents.Execute<IPointerClickHandler>(go, data, (h, d) => h.OnPointerClick((PointerEventData)d)));
        button.OnPointerClick(data);
        Assert.Equal(1, clicks);
    }
}
