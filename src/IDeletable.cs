/// <summary>
/// A screen that can delete an item after the "Confirm Delete" popup.
/// </summary>
public interface IDeletable
{
    void ExecuteDelete();
    void CancelDelete();
    string GetDeleteMessage();
    void ShowDeletePopup();
}
