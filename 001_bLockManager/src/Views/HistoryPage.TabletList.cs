using Xamarin.Forms;

namespace bLockManager.Views {
    public partial class HistoryPage : global::Xamarin.Forms.ContentPage {

        private sealed partial class TabletItemTemplate {

            /// <summary>
            /// Must be set before LoadDataTemplate runs. FindResource walks it in order, and a null
            /// array throws at the first resource lookup.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Builds the tablet history row as a single grid line of labels. The star widths
            /// 4:2:3:2:3:3:3:3 sum to 23, so a 460-unit row gives 80 to the timestamp, 40 to the
            /// action and 60 to the lock name.
            /// </summary>
            internal object LoadDataTemplate () {
                var grid = new Grid {
                    Style = (Style)FindResource ("GridMargin"),
                    BackgroundColor = Color.White,
                    RowSpacing = 0,
                    ColumnSpacing = 1,
                };
                grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (4, GridUnitType.Star) });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) });

                var timestampLabel = new Label { Margin = new Thickness (0d, 0d, 5d, 0d) };
                timestampLabel.SetBinding (Label.TextProperty, "Timestamp");
                AddToGrid (grid, timestampLabel, 0);

                var actionLabel = new Label ();
                actionLabel.SetBinding (Label.TextProperty, "Action");
                AddToGrid (grid, actionLabel, 1);

                // One line with tail truncation keeps a long lock name from wrapping and growing
                // the row.
                var lockNameLabel = new Label {
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness (0d, 0d, 5d, 0d),
                };
                lockNameLabel.SetBinding (Label.TextProperty, "Lock.Name");
                AddToGrid (grid, lockNameLabel, 2);

                var handleLabel = new Label ();
                // The handle text comes from LockBarrel.Index through HandleIdConverter. If
                // neither a parent nor the application defines that key, the raw index is shown.
                handleLabel.SetBinding (Label.TextProperty, new Binding ("LockBarrel.Index", converter: (IValueConverter)FindResource ("HandleIdConverter")));
                AddToGrid (grid, handleLabel, 3);

                var barrelLabel = new Label ();
                barrelLabel.SetBinding (Label.TextProperty, "LockBarrel.Description");
                AddToGrid (grid, barrelLabel, 4);

                var userLabel = new Label ();
                // Email is the fallback text. Each trigger below replaces it only when its pair of
                // "True"/"False" conditions matches, so a user with neither name entered shows the
                // email.
                userLabel.SetBinding (Label.TextProperty, "User.Email");

                // These FormattedStrings are created on every call, so each cell gets its own
                // setter values.
                var fullName = new FormattedString ();
                fullName.Spans.Add (BoundSpan ("User.FirstName"));
                fullName.Spans.Add (new Span { Text = " " });
                fullName.Spans.Add (BoundSpan ("User.LastName"));
                userLabel.Triggers.Add (new MultiTrigger (typeof (Label)) {
                    Conditions = {
                        DataEnteredCondition ("User.FirstName", "True"),
                        DataEnteredCondition ("User.LastName", "True"),
                    },
                    Setters = {
                        new Setter { Property = Label.FormattedTextProperty, Value = fullName },
                    },
                });

                var lastNameOnly = new FormattedString ();
                lastNameOnly.Spans.Add (BoundSpan ("User.LastName"));
                userLabel.Triggers.Add (new MultiTrigger (typeof (Label)) {
                    Conditions = {
                        DataEnteredCondition ("User.FirstName", "False"),
                        DataEnteredCondition ("User.LastName", "True"),
                    },
                    Setters = {
                        new Setter { Property = Label.FormattedTextProperty, Value = lastNameOnly },
                    },
                });

                var firstNameOnly = new FormattedString ();
                firstNameOnly.Spans.Add (BoundSpan ("User.FirstName"));
                userLabel.Triggers.Add (new MultiTrigger (typeof (Label)) {
                    Conditions = {
                        DataEnteredCondition ("User.FirstName", "True"),
                        DataEnteredCondition ("User.LastName", "False"),
                    },
                    Setters = {
                        new Setter { Property = Label.FormattedTextProperty, Value = firstNameOnly },
                    },
                });
                AddToGrid (grid, userLabel, 5);

                var deviceLabel = new Label ();
                deviceLabel.SetBinding (Label.TextProperty, new Binding ("DeviceId", converter: (IValueConverter)FindResource ("SystemIdConverter")));
                AddToGrid (grid, deviceLabel, 6);

                return new ViewCell { View = grid };
            }

            /// <summary>
            /// Every view goes in row 0, the only row, so the column alone decides its place.
            /// </summary>
            static void AddToGrid (Grid grid, View view, int column) {
                Grid.SetRow (view, 0);
                Grid.SetColumn (view, column);
                grid.Children.Add (view);
            }

            static Span BoundSpan (string path) {
                var span = new Span ();
                span.SetBinding (Span.TextProperty, path);
                return span;
            }

            /// <summary>
            /// The value is a string because it is compared with the converter's output, not with a
            /// bool.
            /// </summary>
            BindingCondition DataEnteredCondition (string path, string value) {
                return new BindingCondition {
                    Binding = new Binding (path, converter: (IValueConverter)FindResource ("dataHasBeenEntered")),
                    Value = value,
                };
            }

            /// <summary>
            /// Parent resources win over application resources, and among parents the first one
            /// holding the key wins. Parents that are not VisualElement are skipped, and null is
            /// returned when no dictionary has the key.
            /// </summary>
            object FindResource (string key) {
                foreach (var parent in parentValues) {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out var value))
                        return value;
                }
                object applicationValue = null;
                Application.Current?.Resources?.TryGetValue (key, out applicationValue);
                return applicationValue;
            }
        }
    }
}
