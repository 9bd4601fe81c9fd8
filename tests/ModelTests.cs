/*
 * These xUnit checks cover small model rules: naming a user type by its index, splitting a name
 * into first and last parts, CourseVM's id-and-name text and expiry type in both directions,
 * ComboboxItem equality, and PropertyCopier. The assembly attribute runs every test in this
 * assembly one after another.
 */
using BradaVio;
using DorsaRen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ModelTests
{
    [Fact]
    public void UserTypeIsNamedByItsIndex()
    {
        Assert.Equal("Operator", new DataSrcApp().GetUserType("2"));
    }

    [Fact]
    public void NamesSplitOnTheirSpaces()
    {
        var two = new User { Name = "Ann Lee" };
        var three = new User { Name = "Ann Marie Lee" };
        var one = new User { Name = "Cher" };
        Assert.Equal(("Ann", "Lee"), (two.FirstName, two.LastName));
        // With three words the middle one is dropped; a single word serves as both first and last
        // name, and no name gives empty strings.
        Assert.Equal(("Ann", "Lee"), (three.FirstName, three.LastName));
        Assert.Equal(("Cher", "Cher"), (one.FirstName, one.LastName));
        Assert.Equal(("", ""), (new User().FirstName, new User().LastName));
    }

    [Fact]
    public void CourseShowsItsIdAndNameAndExpiryTypeBothWays()
    {
        var course = new CourseVM { CourseId = "A1", CourseName = "Safety", ExpiryType = 2 };
        Assert.Equal("A1(Safety)", course.IDAndName);
        Assert.Equal("Never Expires", course.strExpiryType);
        course.strExpiryType = "Expires after number of days";
        // Setting the text sets ExpiryType back to 1, so the mapping works both ways.
        Assert.Equal(1, course.ExpiryType);
    }

    [Fact]
    public void ComboboxItemsAreEqualByTextAndValueText()
    {
        var a = new Settings.ComboboxItem { Text = "One", Value = 1 };
        // Value 1 and value "1" compare equal, because values are compared by their text.
        Assert.True(a == new Settings.ComboboxItem { Text = "One", Value = "1" });
        Assert.True(a.Equals((object)new Settings.ComboboxItem { Text = "One", Value = 1 }));
        Assert.True(a != new Settings.ComboboxItem { Text = "Two", Value = 1 });
        Assert.False(a.Equals("One"));
        // Comparing with null works on either side without throwing.
        Assert.True(a != null && !(null == a));
        Assert.True(new Settings.ComboboxItem { Text = "None" } == new Settings.ComboboxItem { Text = "None" });
    }

    [Fact]
    public void CopierCopiesPropertiesOfSameNameAndType()
    {
        var source = new Course { Id = "7", CourseName = "First aid", ExpiryType = 1 };
        var target = new CourseVM();
        PropertyCopier<Course, CourseVM>.Copy(source, target);
        Assert.Equal(("7", "First aid", 1), (target.Id, target.CourseName, target.ExpiryType));
    }
}
