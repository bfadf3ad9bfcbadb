/*
 * Turns the children of one transform into an exclusive selection. Each child gets a RadioButton
 * that tints its Image, and each child Button's click goes through OnSelectedItemChanged. That
 * method greys every item, highlights the chosen one and raises onSelectedItemChanged with its
 * index.
 */
using UnityEngine;
using UnityEngine.UI;

public class RadioGroup : MonoBehaviour
{
    public delegate void SelectedItemChangedDelegate(int index);

    public SelectedItemChangedDelegate onSelectedItemChanged;

    public Color defaultColor = Color.grey;
    public Color selectedColor = Color.white;

    [Space]
    public int selectedItem = -1;

    private RadioButton[] radioButtons = new RadioButton[0];

    void Awake()
    {
        Transform root = gameObject.transform;
        radioButtons = new RadioButton[root.childCount];
        for (int i = 0; i < root.childCount; i++)
        {
            // Copied on each iteration so that each click lambda captures its own index rather
            // than the shared loop variable.
            int index = i;
            Transform child = root.GetChild(i);
            // On an active object, AddComponent runs the new RadioButton's Awake immediately, so
            // its Image is found before any SetColor call.
            radioButtons[index] = child.gameObject.AddComponent<RadioButton>();
            Button button = child.gameObject.GetComponent<Button>();
            if (button)
            {
                button.onClick.AddListener(() => { OnSelectedItemChanged(index); });
            }
        }

        if (selectedItem != -1 && selectedItem >= 0 && selectedItem < radioButtons.Length)
        {
            OnSelectedItemChanged(selectedItem);
        }
    }

    /// <summary>
    /// The index must be valid. SelectItem and Awake check the range, and clicks pass their own
    /// child index.
    /// </summary>
    private void OnSelectedItemChanged(int index)
    {
        foreach (RadioButton button in radioButtons)
        {
            button.SetColor(defaultColor);
        }
        radioButtons[index].SetColor(selectedColor);

        if (onSelectedItemChanged != null) onSelectedItemChanged(index);
    }

    public void SelectItem(int index)
    {
        if (index >= 0 && index < radioButtons.Length)
        {
            OnSelectedItemChanged(index);
        }
    }

    public class RadioButton : MonoBehaviour
    {
        Button button;
        Image image;

        void Awake()
        {
            button = GetComponent<Button>();
            image = GetComponent<Image>();
        }

        public void SetColor(Color color)
        {
            if (image)
            {
                image.color = color;
            }
        }
    }
}
