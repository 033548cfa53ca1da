/// <summary>
/// A scene component that GameManager notifies on the main thread when tasks bring news.
/// </summary>
public interface IRefresher
{
    void RefreshAll();
    void RefreshObject(object obj);
    void GetServerResponse(ServerResponse msg);
}
