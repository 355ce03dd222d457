/*
 * A choice between add and delete; eAdd is an alias for ADD.
 */
namespace GarveZo.Forms {
    public enum eAddDelete_e {
        ADD,
        eAdd = ADD,
        DELETE
    }
}
