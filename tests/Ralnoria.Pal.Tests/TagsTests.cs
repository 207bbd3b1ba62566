/*
 * Covers text tags such as {{#id:signer:type(...)}} written into page text.
 * DocumentParser.GetFormFields, with ParseTags and DeleteTagText, turns each tag into a tag record
 * and a real field, and removes the tag text while keeping the words around it.
 * AdvancedTagExtractor is called directly to show how malformed tags and repeated ids are handled
 * and what reaches its error callback.
 */
using pdftron.PDF;
using Xunit;

namespace Ralnoria.Pal.Tests;

public class TagsTests
{
    [Fact]
    public void GetFormFieldsTurnsTagsIntoFieldsAndDeletesTheirText()
    {
        var pdf = TestPdfs.Text([
            "Please sign here {{#sig1:1:signature(type=ClickToSign,automaticsignerprofile=p1)}} thanks",
            "Name {{#name:2:textbox(isrequired=true):common(defaultvalue=John_Smith)}} please",
            "Colour {{#colour:1:combobox(items=Red,Dark_blue)}} and agree {{#agree:2:checkbox:common(defaultvalue=true)}} done",
            "Witness {{#witness:1:signature:position(xfromright=20,yfromtop=160)}} end"]);

        // The modified document is returned in ModifiedDocument, which is parsed again further
        // down.
        var result = new DocumentParser().GetFormFields(new MemoryStream(pdf), new DocumentParsionOptions { ParseTags = true, DeleteTagText = true });

        Assert.Equal(["sig1", "name", "colour", "agree", "witness"], result.Tags.Select(t => t.Id));
        Assert.Equal([1, 2, 1, 2, 1], result.Tags.Select(t => t.SignerIndex));
        Assert.Equal([FormFieldType.Signature, FormFieldType.TextBox, FormFieldType.ComboBox, FormFieldType.CheckBox, FormFieldType.Signature], result.Tags.Select(t => t.FieldType));
        var (sig, name, colour, agree, witness) = (result.Tags[0], result.Tags[1], result.Tags[2], result.Tags[3], result.Tags[4]);
        // The signature type comes back lower-cased.
        Assert.Equal(("clicktosign", "p1"), (sig.SignatureAttributes.SignatureType, sig.SignatureAttributes.AutomaticSignerProfile));
        // Underscores in attribute values become spaces, so John_Smith is read as "John Smith".
        Assert.Equal(("John Smith", true), (name.TextBoxAttributes.DefaultText, name.TextBoxAttributes.IsRequired));
        Assert.Equal(["Red", "Dark blue"], colour.ComboBoxAttributes.Items);
        Assert.True(agree.CheckBoxAttributes.Checked);
        // The sig1 tag sits on the first text line at y 780, so its box ends above 760; agree
        // follows colour on the same line, so it starts to the right of it.
        Assert.True(sig.Position.y2 > 760 && sig.Position.x1 > 100 && agree.Position.x1 > colour.Position.x2);
        // The position part: 20 to the right edge, 160 down from the top.
        Assert.Equal(20, witness.Position.x2 - witness.Position.x1, 3);
        // y1 is the upper edge, so y1 - y2 is the 160 from yfromtop, with up to one point of
        // slack.
        Assert.InRange(witness.Position.y1 - witness.Position.y2, 160, 161);

        var fields = new DocumentParser().GetFormFields(new MemoryStream(result.ModifiedDocument), new DocumentParsionOptions()).Fields;
        Assert.Equal(["agree", "colour", "name", "sig1", "witness"], fields.Select(f => f.Id).Order());
        foreach (var tag in result.Tags)
            Assert.Equal(tag.Position.x1 * 100 / 72, fields.Single(f => f.Id == tag.Id).Left, 0);

        var text = TestPdfs.PdfToText(result.ModifiedDocument);
        // No tag text is left, but the words on both sides of each tag are still there.
        Assert.DoesNotContain("{{", text);
        foreach (var word in new[] { "Please sign here", "thanks", "Name", "please", "Colour", "and agree", "done", "Witness", "end" }) Assert.Contains(word, text);
    }

    [Fact]
    public void BadTagsAreSkippedAndDuplicateIdsMadeDistinct()
    {
        var logged = new List<string>();
        var doc = new PDFDoc(new MemoryStream(TestPdfs.Text(["{{#u1:1:unknowntype}} {{#s2:x:signature}}", "{{#dup:1:signature}} {{#dup:1:signature}} {{#dup:1:signature}}", "{{#twin:1:signature}} {{#twin:1:signature}}"])));

        // The callback receives the exception and a message, and only the message is kept.
        var tags = new AdvancedTagExtractor((e, m) => logged.Add(m)).ExtractAdvancedTags(doc, false);

        // Three dup tags and two twin tags come out as five distinct ids, each backed by its own
        // field.
        Assert.Equal(5, tags.Select(t => t.Id).Distinct().Count());
        Assert.All(tags, t => Assert.NotNull(doc.GetField(t.Id)));
        Assert.All(tags, t => Assert.Matches("^(dup|twin)", t.Id));
        // Only the bad signer index is reported; the tag with an unknown type is skipped without a
        // message.
        Assert.Equal(["Error converting signer index for: x"], logged);
    }

}
