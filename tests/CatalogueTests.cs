/*
 * Checks that the catalogue reader keys songs by path and skips a row whose Name column is empty.
 */
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    public class CatalogueTests
    {
        [Fact]
        public void RowWithoutNameIsSkipped()
        {
            Dictionary<string, Item> songs = CSVReader.GetConfig("Path,Name,BMP,StartTime,Diamonds,Type,MP3 version\na.mp3,A,100,0,0,OPEN,1\nb.mp3,,100,0,0,OPEN,1\n");

            Assert.Single(songs);
            Assert.True(songs.ContainsKey("a.mp3"));
        }
    }
}
