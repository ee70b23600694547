/*
 * Holds one matrix button's texts and image, and passes its id to UI.instance when pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonUiHolder : MonoBehaviour
{
    public int id;
    public Text buttonText;
    public Text startText;
    public Text endText;
    public Image itemImage;

    public void OnButtonPressed()
    {
        UI.instance.OnButtonPressedWithID(id);
    }
}
