using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SmokeTests : SceneTest, IClassFixture<ServerFixture>
{
    readonly ServerFixture server;
    public SmokeTests(ServerFixture server) : base(server.Url) { this.server = server; }

    [Fact]
    public void SignUpThenLogIn()
    {
        Load(ContentHandler.ACCOUNT_CREATION);
        var form = Screen<AccountCreation>();
        form.email.text = "zoe@example.org"; form.password.text = "secret"; form.firstName.text = "Zoé"; form.lastName.text = "Martin";
        form.OnSubmitClicked();
        Assert.True(RunUntil(() => ContentHandler.Instance.CurrentScreenName == ContentHandler.SELECTION_MENU));
        Assert.Equal("Zoé", GameObject.Find("User Name").GetComponent<Text>().text);
    }
}
