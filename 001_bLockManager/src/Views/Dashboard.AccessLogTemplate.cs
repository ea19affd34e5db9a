/*
 * Builds in code the list cell for one dashboard access-log entry. The cell is a three-row grid
 * with an action icon spanning all rows on the left and, on the right, the user, the lock name and
 * the timestamp. Every value is bound to the item's Action, User, Lock or Timestamp properties.
 * Converters are fetched by key through FindConverter, which checks the page's resources before
 * the application's. The user line defaults to the email, and triggers swap it for whichever name
 * parts have been entered.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    public partial class Dashboard : ContentPage
    {
        /// <summary>
        /// Data template to show when entry is an access log.
        /// </summary>
        /// <returns>Data template.</returns>
        object LoadDataTemplate()
        {
            // The first column is a fixed 50 units wide for the icon and the second sizes to its
            // text; all three rows size to their single label.
            Grid gridTemplate = new Grid()
            {
                Margin = new Thickness(0, 5),
                RowSpacing = 0,
                RowDefinitions = {
                    new RowDefinition()
                    {
                        // Lengths are parsed from strings with GridLengthTypeConverter, the same
                        // conversion XAML uses, so "Auto" gives an auto-sized row and "50" an
                        // absolute width of 50.
                        Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto"),
                    },
                    new RowDefinition()
                    {
                        Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto"),
                    },
                    new RowDefinition()
                    {
                        Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto"),
                    },
                },
                ColumnDefinitions = {
                    new ColumnDefinition()
                    {
                        Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("50"),
                    },
                    new ColumnDefinition()
                    {
                        Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto"),
                    },
                },
            };

            Image imgAction = new Image()
            {
                Margin = new Thickness(15, 5, 5, 5),
                Aspect = Aspect.AspectFit,
            };
            Grid.SetColumn(imgAction, 0);
            Grid.SetRow(imgAction, 0);
            // Spanning rows 0 to 2 keeps the icon beside the whole three-line text block instead
            // of only the first line.
            Grid.SetRowSpan(imgAction, 3);
            // The action value reaches the image only through the "ActionConverter" resource; if
            // that key is in neither resource dictionary, FindConverter fails while the cell is
            // being built.
            imgAction.SetBinding(Image.SourceProperty, new Binding("Action", converter: FindConverter("ActionConverter")));

            // Each trigger's formatted string gets its own span objects, so no span instance is
            // placed in more than one formatted string.
            Span spanFullFirstName = new Span();
            spanFullFirstName.SetBinding(Span.TextProperty, "User.FirstName");
            Span spanFullLastName = new Span();
            spanFullLastName.SetBinding(Span.TextProperty, "User.LastName");
            Span spanLastName = new Span();
            spanLastName.SetBinding(Span.TextProperty, "User.LastName");
            Span spanFirstName = new Span();
            spanFirstName.SetBinding(Span.TextProperty, "User.FirstName");

            Label lblKeyDetails = new Label()
            {
                FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"),
            };
            Grid.SetColumn(lblKeyDetails, 1);
            Grid.SetRow(lblKeyDetails, 0);
            // The email is the fallback text, which stays visible when no trigger matches, that
            // is, when neither name part has been entered.
            lblKeyDetails.SetBinding(Label.TextProperty, "User.Email");
            // All conditions of a MultiTrigger must hold. Each condition passes a name part
            // through "dataHasBeenEntered" and compares the result with "True" or "False", so the
            // three triggers cover three distinct combinations and at most one is active. For
            // example, FirstName "Ana" with an empty LastName matches only the third trigger, and
            // the label reads "Ana".
            lblKeyDetails.Triggers.Add(
                new MultiTrigger(typeof(Label))
                {
                    Conditions =
                    {
                        new BindingCondition()
                        {
                            Binding = new Binding("User.FirstName", converter: FindConverter("dataHasBeenEntered")),
                            Value = "True",
                        },
                        new BindingCondition()
                        {
                            Binding = new Binding("User.LastName", converter: FindConverter("dataHasBeenEntered")),
                            Value = "True"
                        },
                    },
                    Setters = {
                        new Setter()
                        {
                            // While the trigger is active, FormattedText replaces the bound email
                            // text. When the condition stops holding, the setter is undone and the
                            // email shows again.
                            Property = Label.FormattedTextProperty,
                            Value = new FormattedString()
                            {
                                Spans = {
                                    spanFullFirstName,
                                    new Span()
                                    {
                                        Text = " "
                                    },
                                    spanFullLastName,
                                },
                            },
                        },
                    },
                });
            lblKeyDetails.Triggers.Add(
                new MultiTrigger(typeof(Label))
                {
                    Conditions =
                    {
                        new BindingCondition()
                        {
                            // Matches when the first name is absent and the last name is present,
                            // so the label shows the last name alone.
                            Binding = new Binding("User.FirstName", converter: FindConverter("dataHasBeenEntered")),
                            Value = "False",
                        },
                        new BindingCondition()
                        {
                            Binding = new Binding("User.LastName", converter: FindConverter("dataHasBeenEntered")),
                            Value = "True"
                        },
                    },
                    Setters = {
                        new Setter()
                        {
                            Property = Label.FormattedTextProperty,
                            Value = new FormattedString()
                            {
                                Spans = {
                                    spanLastName,
                                },
                            },
                        },
                    },
                });
            lblKeyDetails.Triggers.Add(
                new MultiTrigger(typeof(Label))
                {
                    Conditions =
                    {
                        new BindingCondition()
                        {
                            // Matches when the first name is present and the last name is absent,
                            // so the label shows the first name alone.
                            Binding = new Binding("User.FirstName", converter: FindConverter("dataHasBeenEntered")),
                            Value = "True",
                        },
                        new BindingCondition()
                        {
                            Binding = new Binding("User.LastName", converter: FindConverter("dataHasBeenEntered")),
                            Value = "False"
                        },
                    },
                    Setters = {
                        new Setter()
                        {
                            Property = Label.FormattedTextProperty,
                            Value = new FormattedString()
                            {
                                Spans =
                                {
                                    spanFirstName,
                                },
                            },
                        },
                    },
                });

            // The lock name fills the middle row, with no converter applied.
            Span spanLockName = new Span();
            spanLockName.SetBinding(Span.TextProperty, "Lock.Name");
            Label lbLockDetails = new Label()
            {
                FormattedText = new FormattedString()
                {
                    Spans = {
                        spanLockName,
                    },
                },
            };
            Grid.SetColumn(lbLockDetails, 1);
            Grid.SetRow(lbLockDetails, 1);

            Span spanTimestamp = new Span();
            // Timestamp is bound without a converter or format string, so it appears as its
            // default string form.
            spanTimestamp.SetBinding(Span.TextProperty, "Timestamp");
            Label lblDateTime = new Label()
            {
                FormattedText = new FormattedString()
                {
                    Spans = {
                        spanTimestamp,
                    },
                },
            };
            Grid.SetColumn(lblDateTime, 1);
            Grid.SetRow(lblDateTime, 2);

            // Row and column were set as attached properties above, but they only take effect once
            // each view is added to the grid.
            gridTemplate.Children.Add(imgAction);
            gridTemplate.Children.Add(lblKeyDetails);
            gridTemplate.Children.Add(lbLockDetails);
            gridTemplate.Children.Add(lblDateTime);


            // The grid is wrapped in a ViewCell because list rows are cells rather than plain
            // views; the caller receives it typed as object.
            ViewCell template = new ViewCell()
            {
                View = gridTemplate,
            };

            return template;
        }

        /// <summary>
        /// Looks up a value converter in the page's resources, then in the application's.
        /// </summary>
        /// <param name="key">Resource key.</param>
        /// <returns>Value converter.</returns>
        IValueConverter FindConverter(string key)
        {
            // Resources is checked for null first. A converter defined on the page takes
            // precedence over one with the same key at application level.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return (IValueConverter)value;
            // Falls back to the application dictionary. A missing key fails in the indexer, and an
            // entry that is not an IValueConverter fails in the cast.
            return (IValueConverter)Application.Current.Resources[key];
        }
    }
}
