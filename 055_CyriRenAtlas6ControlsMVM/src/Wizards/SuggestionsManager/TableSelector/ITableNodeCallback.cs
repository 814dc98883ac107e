/*
 * Declares table node actions and sort orders. OnToggleTable returns a bool, while the other
 * actions return nothing.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager.TableSelector
{
    public interface ITableNodeCallback
    {
        void OnAdd(TableNodeBase tableNode);
        void OnRemove(TableNodeBase tableNode);

        IAtlasController Atlas { get; }
        void OnLabelChanged(TableNodeBase tableNode);
        bool OnToggleTable(TableNodeBase tableNode);
    }

    public enum SortMethod
    {
        Manual,
        Name,
        Label,
        DateAdded
    }
}
