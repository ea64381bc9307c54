/*
 * Checks navigation: page 1 shows on open, and each nav click leaves only its page visible and
 * only its button Selected. The page must have built controls, and the title label must copy the
 * button text; closing disposes the form.
 */
namespace G_Mouse_Macro.Tests
{
    [Collection("ui")]
    public class StartTests
    {
        [Fact]
        public void EachNavButtonShowsItsBuiltPageAndClosingDisposesTheWindow()
        {
            MainForm form = Ui.Open();
            Control[] nav = Ui.Get<Control[]>(form, "navButtons");
            Control[] pages = Ui.Get<Control[]>(form, "pagePanels");
            Assert.True(pages[1].Visible);

            // The order ends on page 1 to confirm switching back to the start page.
            foreach (int page in new[] { 2, 3, 4, 5, 1 })
            {
                Ui.Click(nav[page]);
                for (int i = 0; i < pages.Length; i++)
                {
                    Assert.Equal(i == page, pages[i].Visible);
                    Assert.Equal(i == page, Ui.Get<bool>(nav[i], "Selected"));
                }
                Assert.NotEmpty(pages[page].Controls);
                Assert.Equal(nav[page].Text, Ui.Get<Label>(form, "titleLabel").Text);
            }

            form.Close();
            Assert.True(form.IsDisposed);
        }
    }
}
