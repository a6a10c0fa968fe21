/*
 * Checks the launcher's data models against inline sample input, with no disk or network access.
 * One test reads an update list into GameInfo with XmlSerializer and checks the merged AllFiles
 * list. The other two read news replies into LauncherApiResponse with System.Text.Json.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Serialization;
using Xunit;

namespace RalveVan.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// The sample gives a file and a zip the same ID 2, gives one file the non-numeric ID x,
        /// and sets Path on some entries and leaves it off others.
        /// </summary>
        private const string UpdateListXml =
            "<Game codename=\"game\" name=\"Game\" exe=\"game.exe\" version=\"1.2\">" +
            "<Info background=\"https://cdn.example/bg.jpg\" />" +
            "<File ID=\"2\" FileSize=\"10\" Path=\"data\" Name=\"a.pak\" MD5=\"m2\" />" +
            "<File ID=\"x\" FileSize=\"5\" Name=\"readme.txt\" MD5=\"mx\" />" +
            "<File ID=\"1\" FileSize=\"20\" Name=\"game.exe\" MD5=\"m1\" />" +
            "<Zip ID=\"2\" FileSize=\"30\" Path=\"data\" Name=\"pack.ZIP\" MD5=\"z2\" />" +
            "</Game>";

        [Fact]
        public void UpdateListIsReadAndMergedAsTheLauncherUsesIt()
        {
            var serializer = new XmlSerializer(typeof(GameInfo));
            GameInfo game;
            using (var reader = new StringReader(UpdateListXml))
                game = (GameInfo)serializer.Deserialize(reader);

            Assert.Equal("game", game.CodeName);
            Assert.Equal("Game", game.Name);
            Assert.Equal("game.exe", game.Exe);
            Assert.Equal("1.2", game.Version);
            Assert.Equal("https://cdn.example/bg.jpg", game.Info.BackgroundUrl);
            Assert.Equal(3, game.Files.Count);
            Assert.Single(game.Zips);

            var all = game.AllFiles;
            // The merged list is expected to hold three entries, not four: the zip takes the place
            // of the file with ID 2, and the order comes out as ID 1, ID 2, then x.
            Assert.Equal(new[] { "game.exe", "pack.ZIP", "readme.txt" }, all.Select(f => f.Name));
            Assert.Equal(30, all[1].FileSize);
            Assert.True(all[1].IsZip);
            Assert.False(all[0].IsZip);
            // Because the expected value is built with Path.Combine, the check holds whatever the
            // platform's path separator is.
            Assert.Equal(Path.Combine("data", "pack.ZIP"), all[1].GetFullPath());
            // With no Path attribute, the full path is expected to be the bare Name.
            Assert.Equal("game.exe", all[0].GetFullPath());
        }

        [Fact]
        public void NewsReplyIsReadWithTheServiceNames()
        {
            // The keys use the service's snake_case names, and the Vietnamese text checks that
            // non-ASCII values come through unchanged.
            var json = "{\"success\": true, \"data\": {\"news_latest\": [{\"news_title\": \"Bảo trì\", " +
                "\"category_name\": \"Sự kiện\", \"news_published_date\": \"12/12\", \"link\": \"https://news.example/1\"}]}}";

            var response = JsonSerializer.Deserialize<LauncherApiResponse>(json);

            Assert.True(response.Success);
            var item = Assert.Single(response.Data.NewsLatest);
            Assert.Equal("Bảo trì", item.Title);
            Assert.Equal("Sự kiện", item.CategoryName);
            Assert.Equal("12/12", item.PublishedDate);
            Assert.Equal("https://news.example/1", item.Link);
        }

        [Fact]
        public void FailedNewsReplyReadsAsNotSuccessful()
        {
            // A null data object is expected to give a null Data property instead of throwing.
            var response = JsonSerializer.Deserialize<LauncherApiResponse>("{\"success\": false, \"data\": null}");

            Assert.False(response.Success);
            Assert.Null(response.Data);
        }
    }
}
