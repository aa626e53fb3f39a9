/*
 * Swaps a Toggle's image between selectedSprite and its starting sprite as the value changes;
 * Start captures that starting sprite and subscribes the handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class Toggler : MonoBehaviour {
    private Toggle targetToggle;
    public Sprite selectedSprite;
    private Sprite regularSprite;

    private void Start() {
        targetToggle = GetComponent<Toggle>();
        regularSprite = (targetToggle.targetGraphic as Image).sprite;
        targetToggle.toggleTransition = Toggle.ToggleTransition.None;
        targetToggle.onValueChanged.AddListener(OnTargetToggleValueChanged);
    }

    public void OnTargetToggleValueChanged(bool newValue) {
        if (targetToggle != null) {
            Image targetImage = targetToggle.targetGraphic as Image;
            if (targetImage != null) {
                SpriteState state = targetToggle.spriteState;
                // Highlighted and disabled sprites are set to match, so hovering or disabling
                // still shows the sprite for the current value.
                targetImage.sprite = state.highlightedSprite = state.disabledSprite = newValue ? selectedSprite : regularSprite;
                targetToggle.spriteState = state;
            }
        }
    }
}
