/*
 * Kind of a grid cell: None, CmbSel or CmbArr.
 */
namespace MyNewDataGrid {
    public enum TypeCell {
        None,
        CmbSel,
        CmbArr
    }
}
