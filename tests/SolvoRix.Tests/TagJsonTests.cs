/*
 * Checks how a receipt list item sets its business and personal tag switches from the tag JSON
 * string passed as its last argument: the default constant, a JSON with Personal set to true, and
 * an empty string.
 */
using System;
using SolvoRix;
using SolvoRix.Model;
using SolvoRix.Utils;
using Xunit;

namespace SolvoRix.Tests
{
    public class TagJsonTests
    {
        /// <summary>
        /// Builds an item whose decoder and receipt are fixed, so that only the tag string changes
        /// between cases.
        /// </summary>
        static ReceiptsListPageItem Item(string tag) =>
            new ReceiptsListPageItem(new QRCodedDecoder("R", "D", "X"), new ReceiptsEntity { ReceiptId = "X" }, DateTime.Now, null, tag);

        [Fact]
        public void ListItemReadsItsTagsFromTheTagJson()
        {
            var none = Item(Constant.JsonString.JSON_TAG_DEFAULT);
            Assert.False(none.TagBusiness.IsSelected || none.TagPersonal.IsSelected);

            // The old app's format, as TransferDataBusiness writes it.
            var personal = Item("{\"tags\":[{\"key\":\"Business\",\"value\":false},{\"key\":\"Personal\",\"value\":true}]}");
            Assert.False(personal.TagBusiness.IsSelected);
            Assert.True(personal.TagPersonal.IsSelected);
            Assert.Equal(Constant.Name.PERSONAL, personal.TagPersonal.Name);

            // An empty tag string leaves both tags unselected.
            var empty = Item("");
            Assert.False(empty.TagBusiness.IsSelected || empty.TagPersonal.IsSelected);
        }
    }
}
