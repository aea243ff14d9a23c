using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on, and the cases the scripts check for.</summary>
public class RuleTests : Play
{
    [Fact]
    public void AttributeChangesAreClampedToZeroAndMax()
    {
        Attributes.ModifyAttribute(0, 150);
        Attributes.ModifyAttribute(1, 30);
        Attributes.ModifyAttribute(1, -80);

        Assert.Equal(100, Value(0));
        Assert.Equal(1, Attributes.attributes[0].fillImage.fillAmount);
        Assert.Equal(0, Value(1));
        Assert.Equal("0", Attributes.attributes[1].valueText.text);
    }

    [Fact]
    public void EndingsComeInTheirOrder()
    {
        // A whole pass through the pool with no attribute at max gives the Normal ending.
        StartGame();
        Swipe(-300);
        Swipe(-300);
        Swipe(-300);
        Assert.Equal(Attributes.endings[3].endingText, Ui.endingText.text);
        Assert.True(Ui.endingImages[3].gameObject.activeSelf);

        // An attribute at max on the last card of the pass wins over Normal.
        Click("NewGameButton");
        Host.Run(4f);
        Swipe(300);
        Swipe(300);
        Swipe(-300);
        Assert.Equal(Attributes.endings[1].endingText, Ui.endingText.text);
        Assert.True(Ui.endingImages[1].gameObject.activeSelf);

        // Once every attribute has been at max, the next decision gives AllMax.
        Attributes.attributesReachedMax[0] = true;
        Click("NewGameButton");
        Host.Run(4f);
        Swipe(-300);
        Swipe(-300);
        Swipe(300);
        Assert.Equal(Attributes.endings[2].endingText, Ui.endingText.text);
        Click("NewGameButton");
        Host.Run(4f);
        Swipe(-300);
        Assert.Equal(Attributes.endings[4].endingText, Ui.endingText.text);
        Assert.True(Ui.endingImages[4].gameObject.activeSelf);
    }

    [Fact]
    public void DragShortOfTheThresholdSpringsBack()
    {
        StartGame();
        Read();
        Host.Drag(Card.gameObject, 150);
        Host.Drop();
        Host.Run(0.4f);

        var rect = Card.GetComponent<RectTransform>();
        Assert.Equal(0, rect.anchoredPosition.x);
        Assert.Equal(0, rect.localEulerAngles.z);
        Assert.Equal(new[] { 50, 50, 50 }, new[] { Value(0), Value(1), Value(2) });
        Assert.True(Card.isDraggable);
        Assert.DoesNotContain("Reaction", Host.Screen());
    }

    [Fact]
    public void PagesFollowTheHeightOfTheTextBox()
    {
        StartGame();
        // 30 characters a line; a box 45 high holds two lines of 20 and a third line overflows.
        Ui.decisionText.rectTransform.sizeDelta = new Vector2(300, 45);
        Ui.ShowDecisionTextPaged(new string('a', 130));
        Click("TextArea");
        Assert.Equal(60, Ui.decisionText.text.Length);
        Click("TextArea");
        Click("TextArea");
        Assert.Equal(60, Ui.decisionText.text.Length);
        Click("TextArea");
        Click("TextArea");
        Assert.Equal(10, Ui.decisionText.text.Length);
        Assert.True(Card.isDraggable);
    }

    [Fact]
    public void CheckedCasesChangeNothing()
    {
        // An attribute index out of range, in a change or in an ending record.
        Attributes.ResetAll();
        Attributes.ModifyAttribute(3, 10);
        Attributes.ModifyAttribute(-1, 10);
        Ui.UpdateEndingRecordUI(new EndingData { endingType = EndingType.Attribute, attributeIndex = 5 });
        Assert.All(Ui.endingImages, image => Assert.False(image.gameObject.activeSelf));

        // No current decision: the swipe is refused.
        var decisions = DecisionManager.Instance;
        decisions.currentDecision = null;
        decisions.ProcessDecision(true);
        Host.Run(1f);
        Assert.Equal(new[] { 50, 50, 50 }, new[] { Value(0), Value(1), Value(2) });

        // An empty pool: nothing is loaded.
        decisions.decisionPool.Clear();
        decisions.ResetAll();
        Assert.Null(decisions.currentDecision);
    }
}
