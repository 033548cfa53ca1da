/// <summary>
/// The loading popup: shows and hides its own object.
/// </summary>
public class LoadingPopup : Singleton<LoadingPopup>
{
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
