/*
 * Holds a modal button's label, color and a parameterless action for its click.
 */
namespace Jalveren.Components.Modal
{
    public class ModalButtonData
    {
        public string Label { get; set; }

        public ModalButtonDataColor Color { get; set; }

        public System.Action OnClick { get; set; }
    }
}
