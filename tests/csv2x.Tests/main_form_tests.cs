using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace csv2x.Tests
{
    public class main_form_tests
    {
        [Fact]
        public void opens_with_log_output_folder_and_convert_button()
        {
            using (main_form form = new main_form())
            {
                form.Show();
                Control[] controls = form.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>().Concat(new[] { c })).ToArray();
                Assert.Equal("csv2x", form.Text);
                Assert.Contains(controls, c => c is TextBox && ((TextBox)c).Multiline && ((TextBox)c).ReadOnly);
                Assert.Contains(controls, c => c is TextBox && c.Text == Path.Combine(Directory.GetCurrentDirectory(), "output"));
                Assert.Contains(controls, c => c is Button && c.Text == "Convert...");
            }
        }
    }
}
