using Xunit;

public class AccountTests : ServerTest
{
    [Fact]
    public void Register_lands_on_the_hub_with_the_new_name_and_cash()
    {
        SignUp("alice");
        string hub = Play("click popup_Tips button_ok", "click popup_Tips button_ok", "show");
        Assert.Contains("userNameLabel: alice", hub);
        Assert.Contains("userCashAmountLabel: 100", hub);
    }
}
