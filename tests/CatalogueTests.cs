using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Game.Tests
{
    public class CatalogueTests
    {
        static string ShippedCatalogue()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Resources", "Sound", "songconfig.csv")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return File.ReadAllText(Path.Combine(dir, "Resources", "Sound", "songconfig.csv"));
        }

        [Fact]
        public void ShippedCatalogueHoldsEverySongWithItsPriceAndKind()
        {
            Dictionary<string, Item> songs = CSVReader.GetConfig(ShippedCatalogue());

            Assert.Equal(5, songs.Count);
            Assert.Equal("OPEN", songs["TrapHipHop.mp3"].type);
            Assert.Equal(120f, songs["TrapHipHop.mp3"].bmp);
            Assert.Equal("LOCK", songs["Song2.mp3"].type);
            Assert.Equal(50, songs["Song2.mp3"].diamonds);
            Assert.Equal(1, songs["Song5.mp3"].version);
        }

        [Fact]
        public void ColumnsAreFoundByTheirHeaderInAnyOrder()
        {
            Dictionary<string, Item> songs = CSVReader.GetConfig("Type,MP3 version,Diamonds,Name,Path,StartTime,BMP\nLOCK,2,70,My Song,a.mp3,0.5,90");

            Item song = songs["a.mp3"];
            Assert.Equal("My Song", song.name);
            Assert.Equal("LOCK", song.type);
            Assert.Equal(70, song.diamonds);
            Assert.Equal(90f, song.bmp);
            Assert.Equal(0.5f, song.startTime);
            Assert.Equal(2, song.version);
        }

        [Fact]
        public void RowWithoutNameIsSkipped()
        {
            Dictionary<string, Item> songs = CSVReader.GetConfig("Path,Name,BMP,StartTime,Diamonds,Type,MP3 version\na.mp3,A,100,0,0,OPEN,1\nb.mp3,,100,0,0,OPEN,1\n");

            Assert.Single(songs);
            Assert.True(songs.ContainsKey("a.mp3"));
        }
    }
}
