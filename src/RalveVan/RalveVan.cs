/*
 * Defines the data shapes for two inputs. One is a JSON launcher API reply, whose data.news_latest
 * array becomes ApiNewsItem objects. The other is an XML game manifest with a Game root element,
 * read into GameInfo together with its Info, File and Zip children. GameInfo.AllFiles merges the
 * File and Zip lists into one list, using FileEntry.IdNumber as both the key for duplicates and
 * the sort key.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Text.Json.Serialization;

namespace RalveVan
{
    public class LauncherData
    {
        /// <summary>
        /// Left null when the reply has no news_latest key, because this list has no initializer.
        /// </summary>
        [JsonPropertyName("news_latest")]
        public System.Collections.Generic.List<ApiNewsItem> NewsLatest { get; set; }
    }

    public class LauncherApiResponse
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("data")]
        public LauncherData Data { get; set; }
    }

    /// <summary>
    /// Has no serializer attributes, unlike ApiNewsItem, so any serializer would use these property
    /// names as they stand.
    /// </summary>
    public class NewsItem
    {
        public string Category { get; set; }
        public string Title { get; set; }
        public string Date { get; set; }
        public string Url { get; set; }
    }

    public class ApiNewsItem
    {
        [JsonPropertyName("news_title")]
        public string Title { get; set; }

        [JsonPropertyName("category_name")]
        public string CategoryName { get; set; }

        /// <summary>
        /// Kept as a raw string with no date parsing here, so whatever format the API sends passes
        /// through unchanged.
        /// </summary>
        [JsonPropertyName("news_published_date")]
        public string PublishedDate { get; set; }

        [JsonPropertyName("link")]
        public string Link { get; set; }
    }

    [Serializable]
    [XmlRoot("Game")]
    public class GameInfo
    {
        [XmlAttribute("codename")]
        public string CodeName { get; set; }
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("exe")]
        public string Exe { get; set; }
        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlElement("Info")]
        public InfoElement Info { get; set; }

        /// <summary>
        /// Initialized so that a manifest with no File elements still gives an empty list instead
        /// of null, which the Concat in AllFiles depends on.
        /// </summary>
        [XmlElement("File")]
        public System.Collections.Generic.List<FileEntry> Files { get; set; } = new System.Collections.Generic.List<FileEntry>();

        [XmlElement("Zip")]
        public System.Collections.Generic.List<FileEntry> Zips { get; set; } = new System.Collections.Generic.List<FileEntry>();

        [XmlIgnore]
        public System.Collections.Generic.List<FileEntry> AllFiles
        {
            get
            {
                // Zips come after Files, so when both lists hold the same ID, Last keeps the Zip
                // entry. For example, Files with IDs 1 and 3 plus Zips with IDs 3 and 2 give IDs
                // 1, 2, 3, and ID 3 is the Zip version. A new list is built on every read.
                return Files.Concat(Zips)
                    .GroupBy(f => f.IdNumber)
                    .Select(g => g.Last())
                    .OrderBy(f => f.IdNumber)
                    .ToList();
            }
        }
    }

    [Serializable]
    public class InfoElement
    {
        [XmlAttribute("background")]
        public string BackgroundUrl { get; set; }
    }

    [Serializable]
    public class FileEntry
    {
        [XmlAttribute("ID")]
        public string FileId { get; set; }

        [XmlIgnore]
        public int IdNumber
        {
            get
            {
                // A missing or non-numeric ID falls back to int.MaxValue, which sorts it after
                // every numeric ID in AllFiles.
                if (int.TryParse(FileId, out int id))
                    return id;
                return int.MaxValue;
            }
        }

        [XmlAttribute("FileSize")]
        public long FileSize { get; set; }

        [XmlAttribute("Path")]
        public string Path { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Read as text rather than as a bool, and nothing here gives its values a meaning.
        /// </summary>
        [XmlAttribute("IsEncryption")]
        public string IsEncryption { get; set; }

        [XmlAttribute("MD5")]
        public string MD5 { get; set; }

        [XmlIgnore]
        public bool IsZip => Name.EndsWith(".zip", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A null Path counts as empty, so the result is just Name. For example, Path "data" with
        /// Name "a.zip" gives data\a.zip on Windows.
        /// </summary>
        public string GetFullPath() => System.IO.Path.Combine(Path ?? "", Name);
    }
}
