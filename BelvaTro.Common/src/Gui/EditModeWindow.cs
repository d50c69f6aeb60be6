/*
 * Modes a window can open in: add, edit, either followed by selection, or view only.
 */
namespace BelvaTro.Common.Gui
{
    public enum EditModeWindow { Add, Edit, AddAndSelect, EditAndSelect, View }
}
