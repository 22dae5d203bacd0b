/*
 * Each test builds a FlashRotator through Program.Host, sets its naming properties, renders its
 * body by reflection through Program.Render and checks the HTML or the message it writes. Host
 * replaces SPContext.Current and HttpContext.Current on every call, so each part sees a freshly
 * built site and a fresh request.
 */
using System.Text.RegularExpressions;
using FlashWebpart.Example;
using Microsoft.SharePoint;
using Xunit;

namespace FlashWebpart.Tests
{
    /// <summary>
    /// Each test hosts a FlashRotator as the example does, on the example's site.txt: the list Movies
    /// (intro.swf, Product.SWF, outro.swf; its view Featured shows 2 rows), the sub-web news with the list
    /// Clips (news.swf), and the list Empty.
    /// </summary>
    public class FlashRotatorTests
    {
        /// <summary>
        /// Passes an empty string, never null, for any name a test leaves unset; the request is not
        /// secure.
        /// </summary>
        private static FlashRotator Part(string site, string list, string view, string movie)
        {
            FlashRotator part = Program.Host("site.txt", false);
            part.SiteName = site;
            part.ListName = list;
            part.ViewName = view;
            part.MovieName = movie;
            return part;
        }

        /// <summary>
        /// Returns the whole HTML when no movie PARAM is found, so a failing Assert.Equal shows the
        /// part's error message rather than an empty string.
        /// </summary>
        private static string MovieOf(string html)
        {
            Match oMatch = Regex.Match(html, "<PARAM NAME=movie VALUE=\"([^\"]*)\">");
            return oMatch.Success ? oMatch.Groups[1].Value : html;
        }

        [Fact]
        public void ShowsTheMovieAtAUrl()
        {
            FlashRotator part = Part("", "", "", "http://media.example/a.swf");
            part.FlashWidth = 200;
            part.FlashHeight = 100;
            part.AutoPlay = false;
            string html = Program.Render(part);
            Assert.StartsWith("<OBJECT classid=\"clsid:D27CDB6E-AE6D-11cf-96B8-444553540000\"", html);
            Assert.Contains(" width=200 height=100> <PARAM NAME=movie VALUE=\"http://media.example/a.swf\">", html);
            Assert.Contains("<PARAM NAME=play VALUE=False>", html);
            Assert.Contains("<EMBED src=\"http://media.example/a.swf\" quality=high wmode=\"transparent\" width=\"200\" height=\"100\"", html);
        }

        /// <summary>
        /// A non-null field value is used as the movie; a null one falls back to the list, and
        /// Clips holds only news.swf, so that pick is predictable.
        /// </summary>
        [Theory]
        [InlineData("http://media.example/f.swf", "http://media.example/f.swf")]
        [InlineData(null, "/news/Clips/news.swf")]
        public void ShowsTheConnectedFieldOrElseTheList(string field, string movie)
        {
            FlashRotator part = Part("news", "Clips", "", "");
            part.SetConnectionInterface(new Program.FieldProvider(field));
            Assert.Equal(movie, MovieOf(Program.Render(part)));
        }

        /// <summary>
        /// The pick is random, so only membership is checked; Featured has a row limit of 2, and
        /// the stub's GetItems takes the first two items of Movies.
        /// </summary>
        [Theory]
        [InlineData("", "Movies", "", "/Movies/intro.swf /Movies/Product.SWF /Movies/outro.swf")]
        [InlineData("", "Movies", "Featured", "/Movies/intro.swf /Movies/Product.SWF")]
        [InlineData("news", "Clips", "", "/news/Clips/news.swf")]
        public void ShowsARandomMovieOfTheList(string site, string list, string view, string movies)
        {
            Assert.Contains(MovieOf(Program.Render(Part(site, list, view, ""))), movies.Split(' '));
            // A count of zero shows that every web the part opened during rendering was disposed
            // again.
            Assert.Equal(0, SPContext.Current.Site.OpenWebCount);
        }

        /// <summary>
        /// The lowercase "product.swf" must find the item stored as /Movies/Product.SWF.
        /// </summary>
        [Fact]
        public void ShowsTheMovieOfTheGivenFileNameWhateverItsCase()
        {
            Assert.Equal("/Movies/Product.SWF", MovieOf(Program.Render(Part("", "Movies", "", "product.swf"))));
        }

        /// <summary>
        /// Each row leaves out or misnames one thing, and the rendered body must equal the message
        /// exactly, with nothing else around it.
        /// </summary>
        [Theory]
        [InlineData("", "", "", "", "No Sharepoint List defined!")]
        [InlineData("", "Nope", "", "", "Nope: Sharepoint List not found!")]
        [InlineData("", "Movies", "Nope", "", "Sharepoint View not found: Nope")]
        [InlineData("", "Empty", "", "", "The specified Sharepoint List is empty!")]
        [InlineData("", "Movies", "", "missing.swf", "The specified Flash file could not be found in the Sharepoint List!")]
        [InlineData("nope", "Movies", "", "", "<br>Site not found:nope")]
        public void TellsWhatIsMissing(string site, string list, string view, string movie, string message)
        {
            Assert.Equal(message, Program.Render(Part(site, list, view, movie)));
        }

        /// <summary>
        /// Center wraps the OBJECT in both a centered div and a center tag; Right uses only a
        /// right-aligned div.
        /// </summary>
        [Theory]
        [InlineData(FlashRotator.Layouts.Center, "<div style='width:100%; text-align:center'><center><OBJECT ", "</OBJECT></center></div>")]
        [InlineData(FlashRotator.Layouts.Right, "<div style='width:100%; text-align:right'><OBJECT ", "</OBJECT></div>")]
        public void WrapsTheMovieForItsAlignment(FlashRotator.Layouts layout, string start, string end)
        {
            FlashRotator part = Part("", "Movies", "", "intro.swf");
            part.Layout = layout;
            string html = Program.Render(part);
            Assert.StartsWith(start, html);
            Assert.EndsWith(end, html);
        }

        /// <summary>
        /// Host(..., true) makes Request.IsSecure return true, so the http movie URL and the
        /// download codebase must both become https, with no "http:" left anywhere.
        /// </summary>
        [Fact]
        public void UsesHttpsOnASecurePage()
        {
            FlashRotator part = Program.Host("site.txt", true);
            part.MovieName = "http://media.example/a.swf";
            string html = Program.Render(part);
            Assert.Equal("https://media.example/a.swf", MovieOf(html));
            Assert.Contains("codebase=\"https://download.macromedia.com/", html);
            Assert.DoesNotContain("http:", html);
        }

        /// <summary>
        /// With FlashHeight 4711, rendering first writes each item's URL and the matched one, and
        /// the OBJECT is given a height of 300.
        /// </summary>
        [Fact]
        public void TracesInDebugMode()
        {
            FlashRotator part = Part("", "Movies", "", "outro.swf");
            part.FlashHeight = 4711;
            string html = Program.Render(part);
            Assert.StartsWith("<br>/Movies/intro.swf<br>/Movies/Product.SWF<br>/Movies/outro.swf<br>found:/Movies/outro.swf<OBJECT ", html);
            Assert.Contains(" height=300> ", html);

            // Without a movie name, only the item count of the view is traced: 2 for Featured.
            part = Part("", "Movies", "Featured", "");
            part.FlashHeight = 4711;
            Assert.StartsWith("<br>Item count=2<OBJECT ", Program.Render(part));
        }

        /// <summary>
        /// The tool pane must hold exactly one MyEditor, whose ID is the part's ID "FlashRotator1"
        /// followed by "_editorPart".
        /// </summary>
        [Fact]
        public void ShowsProductInformationInTheToolPane()
        {
            MyEditor editor = Assert.IsType<MyEditor>(Assert.Single(Program.CreateEditorParts(Part("", "", "", ""))));
            Assert.Equal("FlashRotator1_editorPart", editor.ID);
            string html = Program.Render(editor);
            Assert.Contains(">EXAMPLE SOFTWARE</a>", html);
            Assert.Contains("Version 1.0.6", html);
        }
    }
}
