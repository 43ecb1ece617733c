/*
 * Builds in code the view tree for one match card. A board grid sized from the screen width holds
 * two overlapping panels. One panel lists the match's attributes in a scrolling column and the
 * other hosts a tag cloud, and each has a curved guiding path and a header button. A rating badge,
 * a selection star and an initially hidden email button sit over the panels. Nearly every value
 * reaches the tree through bindings on the item's binding context, using converters and item
 * templates fetched by key from the page's resources or, failing that, the application's. Taps and
 * clicks go to handlers on MainPage, and a name scope on the root lets the main parts be found by
 * name afterwards.
 */
using Multilingual;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace SomeoneLikeMe
{
    public partial class MainPage : ContentPage
    {
        #region LoadDataTemplate
        /// <summary>
        /// Each call creates a fresh, independent tree and name scope, so every item built from it
        /// gets its own controls; the root board grid is returned typed as object. The local
        /// helpers come first because the initializers below call them inline.
        /// </summary>
        private object LoadDataTemplate()
        {
            // Looks in the page's Resources first and only falls back to the application's
            // dictionary when the key is absent there; the application indexer throws
            // KeyNotFoundException if neither has the key, and each call site's cast throws if the
            // resource is not the expected converter type.
            object StaticResource(string key) =>
                Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key];

            // Applies the binding and hands back the same object, so a control can be created and
            // bound inside a collection initializer without a separate variable.
            T BindingProp<T>(T bindable, BindableProperty property, BindingBase binding) where T : BindableObject
            {
                bindable.SetBinding(property, binding);
                return bindable;
            }

            // Same chaining pattern as BindingProp but for a plain value, used for attached
            // properties such as BindableLayout.ItemTemplate or Grid.Column that an object
            // initializer cannot set.
            T SetProp<T>(T bindable, BindableProperty property, object value) where T : BindableObject
            {
                bindable.SetValue(property, value);
                return bindable;
            }

            #region PLMBoardFirstInsidePLMDataTemplate
            // Root of the card. Anchors of 0,0 make any Scale applied to it grow or shrink from
            // the top-left corner, and grdPLM below reads this Scale to decide whether the inner
            // panels take input.
            var grdPLMBoardFirstInsidePLMDataTemplate = new Grid()
            {
                StyleId = "grdPLMBoardFirstInsidePLMDataTemplate",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                AnchorX = 0,
                AnchorY = 0,
            };
            // Path "." binds to the source object itself, so the width request follows
            // App.ScreenWidthXf rather than anything on the item.
            grdPLMBoardFirstInsidePLMDataTemplate.SetBinding(VisualElement.WidthRequestProperty, new Binding(".", source: App.ScreenWidthXf));
            // The height is the same screen width passed through the Int2IntPlusParam converter
            // with the tab title height as parameter, which ties the card's height to both the
            // screen width and the header row size.
            grdPLMBoardFirstInsidePLMDataTemplate.SetBinding(VisualElement.HeightRequestProperty, new Binding(".",
                converter: (IValueConverter)StaticResource("Int2IntPlusParam"),
                converterParameter: Person.MyTabTitleHeight,
                source: App.ScreenWidthXf));

            // A tap on the board that no input-receiving child takes reaches
            // grdPLMBoardFirstInsidePLMDataTemplate_Tapped.
            var boardTapGestureRecognizer = new TapGestureRecognizer();
            boardTapGestureRecognizer.Tapped += grdPLMBoardFirstInsidePLMDataTemplate_Tapped;
            grdPLMBoardFirstInsidePLMDataTemplate.GestureRecognizers.Add(boardTapGestureRecognizer);
            #endregion

            #region PLM grid
            // Container for the two overlapping panels; its Resources hold an implicit Path style,
            // which therefore reaches both guiding paths below because they are its descendants.
            var grdPLM = new Grid()
            {
                StyleId = "grdPLM",
                Resources = new ResourceDictionary
                {
                    new Style(typeof(Path))
                    {
                        // White fill and a 4-unit stroke for every path in scope, and row 0 with a
                        // row span of 2 so each path covers both rows of its own two-row panel.
                        Setters =
                        {
                            new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                            new Setter { Property = View.MarginProperty, Value = new Thickness(0) },
                            new Setter { Property = Shape.StrokeThicknessProperty, Value = 4d },
                            new Setter { Property = Shape.FillProperty, Value = new SolidColorBrush(Color.White) },
                            new Setter { Property = Grid.RowProperty, Value = 0 },
                            new Setter { Property = Grid.RowSpanProperty, Value = 2 }
                        }
                    }
                }
            };
            // Whether the panels accept touches follows the board's Scale through the
            // Scale12InputTransparent converter; the binding names the board as its source, so it
            // does not depend on the binding context.
            grdPLM.SetBinding(VisualElement.InputTransparentProperty, new Binding("Scale",
                converter: (IValueConverter)StaticResource("Scale12InputTransparent"),
                source: grdPLMBoardFirstInsidePLMDataTemplate));
            #endregion

            #region PlmButtons
            // Tag cloud host, fully transparent at start (Opacity 0). It is created this early so
            // the attributes panel can bind to its Height, and it is only placed into the likes
            // panel near the end of the method.
            var grdPLMTagsCloudInFrameDataTemplateFirstContainer = new Grid()
            {
                StyleId = "grdPLMTagsCloudInFrameDataTemplateFirstContainer",
                Opacity = 0,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(5),
                InputTransparent = false
            };
            // Row 1 takes effect once the host is added to grdPLMLikes, where row 1 lies below the
            // header row.
            Grid.SetRow(grdPLMTagsCloudInFrameDataTemplateFirstContainer, 1);
            // BindableLayout.ItemsSource expects a sequence, so the single binding context (path
            // ".") goes through the SingleDataContext2ListItemsSource_ForDataTemplateUse
            // converter, and whatever it returns becomes the items drawn with the template set
            // next.
            grdPLMTagsCloudInFrameDataTemplateFirstContainer.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(".",
                BindingMode.OneWay,
                (IValueConverter)StaticResource("SingleDataContext2ListItemsSource_ForDataTemplateUse")));
            // The item template is set as a fixed value fetched by key, not bound, so it stays the
            // same for every card.
            grdPLMTagsCloudInFrameDataTemplateFirstContainer.SetValue(BindableLayout.ItemTemplateProperty, StaticResource("TagsCloudInFrameDataTemplate"));
            #endregion

            // Attributes panel. InputTransparent together with CascadeInputTransparent false means
            // the grid itself ignores touches while its button and scroll view still receive them,
            // so taps on its empty areas fall through to what lies beneath. Row 0 is as tall as
            // the tab title for the header button; row 1 sizes to its content.
            var attrPathAndMatchsAttrControlGrids = new Grid()
            {
                StyleId = "grdPLMAttr",
                InputTransparent = true,
                CascadeInputTransparent = false,
                BackgroundColor = Color.Transparent,

                RowDefinitions =
                {
                    new RowDefinition() { Height = Person.MyTabTitleHeight },
                    new RowDefinition() { Height = GridLength.Auto }
                },
            };

            #region GuidingPath
            // Guiding path of the attributes panel. ScaleX -1 mirrors it horizontally, so the same
            // WidthHeight2PathData converter that draws the likes path (ScaleX 1) yields a
            // mirror-image outline here.
            var pthPLMAttr = new Path
            {
                StyleId = "pthPLMAttr",
                Stroke = new SolidColorBrush(Color.FromHex("#90ff0000")),

                ScaleX = -1,
            };
            // The outline is recomputed whenever the panel's Width or Height changes. Both are -1
            // until the first layout pass, so the converter sees those values at least once; the
            // tab title height goes along as the converter parameter.
            pthPLMAttr.SetBinding(Path.DataProperty, new MultiBinding
            {
                Converter = (IMultiValueConverter)StaticResource("WidthHeight2PathData"),
                ConverterParameter = Person.MyTabTitleHeight,

                Bindings =
                {
                    new Binding("Width", source: attrPathAndMatchsAttrControlGrids),
                    new Binding("Height", source: attrPathAndMatchsAttrControlGrids)
                }
            });
            // Added first, so the header button and the body added afterwards draw on top of the
            // path.
            attrPathAndMatchsAttrControlGrids.Children.Add(pthPLMAttr);
            #endregion

            #region Matchs Attributes Control
            // Header button, aligned to the end with a 20-unit right margin; the likes button
            // mirrors it at the start with a 20-unit left margin.
            var buttonMatchsAttribute = new Button
            {
                Text = "Someone like me\nattributes",
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 5, 20, 0),
                BackgroundColor = Color.Transparent,
                FontSize = 16,
                BorderWidth = 0
            };
            // The command is looked up by name on the item's binding context, and a Clicked
            // handler is attached as well, so while the button is enabled a press both runs the
            // command and calls MatchsAttributes_Clicked.
            buttonMatchsAttribute.SetBinding(Button.CommandProperty, new Binding("SetMeMainViewCommand", converterParameter: "0"));
            buttonMatchsAttribute.Clicked += MatchsAttributes_Clicked;
            attrPathAndMatchsAttrControlGrids.Children.Add(buttonMatchsAttribute);
            #endregion

            #region Matchs Attributes Control grid
            // Body of the attributes panel; the 30-unit bottom margin keeps it clear of the
            // panel's lower edge.
            var grdMatchsAttrControls = new Grid()
            {
                StyleId = "grdMatchsAttrControls",
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(10, 5, 10, 30),
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent,
                RowSpacing = 0,
                ColumnSpacing = 0,
            };
            // Row 1 puts the body under the header row, which the button occupies by default.
            Grid.SetRow(grdMatchsAttrControls, 1);
            // The height request follows the actual Height of the tag cloud host in the likes
            // panel, so the bodies of both panels end up the same height; the binding holds a
            // direct reference to that host, so it works even though the host is attached to the
            // tree later.
            grdMatchsAttrControls.SetBinding(VisualElement.HeightRequestProperty, new Binding("Height", source: grdPLMTagsCloudInFrameDataTemplateFirstContainer));

            #region Email
            // Each attribute row pairs a bold caption with a value label bound to a property of
            // the item, here Email shown as is.
            var emailLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,

                Children =
                {
                    new Label()
                    {
                        // The caption is resolved once, at construction, through
                        // TranslateExtension with a null service provider, so it is a fixed string
                        // afterwards; every other caption in this method is a plain literal.
                        Text = (string)new TranslateExtension { Text = "Email:" }.ProvideValue(null),
                        FontAttributes = FontAttributes.Bold
                    },
                    BindingProp(new Label(), Label.TextProperty, new Binding("Email")),
                }
            };
            #endregion
            #region Year of birth
            // Shows an age derived from BirthYear by the BirthYear2Age converter.
            var birthLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,

                Children =
                {
                    new Label()
                    {
                        // NoWrap keeps the caption on one line even when the value beside it is
                        // long.
                        Text = "Age:",
                        FontAttributes = FontAttributes.Bold,
                        LineBreakMode = LineBreakMode.NoWrap
                    },
                    BindingProp(new Label(), Label.TextProperty, new Binding("BirthYear", converter: (IValueConverter)StaticResource("BirthYear2Age"))),
                }
            };
            #endregion
            #region Countries
            // Countries row: a horizontal scroll view around a horizontal stack whose items come
            // from SelectedCountries, each drawn with HorizontalScrolledItemTemplate. The inner
            // BindingProp sets the items source and the outer SetProp the template; both return
            // the same stack, which becomes the scroll view's content.
            var countriesLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,

                Children =
                {
                    new Label()
                    {
                        // Not bold, unlike the other captions, which sets it apart as a
                        // sub-heading under the bold Area caption.
                        Text = "Countries:",
                        FontAttributes = FontAttributes.None,
                    },
                    new ScrollView
                    {
                        Orientation = ScrollOrientation.Horizontal,
                        Margin = new Thickness(3,0),
                        Content = SetProp(
                            BindingProp(new StackLayout()
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Spacing = 0
                            }, BindableLayout.ItemsSourceProperty, new Binding("SelectedCountries")),
                            BindableLayout.ItemTemplateProperty, StaticResource("HorizontalScrolledItemTemplate")),
                    }
                }
            };
            #endregion
            #region Cities
            // Same structure as the countries row, fed by SelectedCities.
            var citiesLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,

                Children =
                {
                    new Label()
                    {
                        Text = "Cities:",
                        FontAttributes = FontAttributes.None,
                    },
                    new ScrollView
                    {
                        Orientation = ScrollOrientation.Horizontal,
                        Margin = new Thickness(3,0),
                        Content = SetProp(
                            BindingProp(new StackLayout()
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Spacing = 0
                            }, BindableLayout.ItemsSourceProperty, new Binding("SelectedCities")),
                            BindableLayout.ItemTemplateProperty, StaticResource("HorizontalScrolledItemTemplate")),
                    }
                }
            };
            #endregion
            #region Area
            // Default vertical orientation stacks the bold Area caption above the countries and
            // cities rows.
            var areaLayout = new StackLayout()
            {
                Children =
                {
                    new Label()
                    {
                        Text = "Area:",
                        FontAttributes = FontAttributes.Bold,
                    },
                    countriesLayout,
                    citiesLayout
                }
            };
            #endregion
            #region Gender
            // Gender text comes from the Gender property through MatchsGender2MatchsGenderText.
            var genderLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label()
                    {
                        Text = "Gender:",
                        FontAttributes = FontAttributes.Bold,
                    },
                    BindingProp(new Label(), Label.TextProperty, new Binding("Gender", converter: (IValueConverter)StaticResource("MatchsGender2MatchsGenderText")))
                }
            };
            #endregion
            #region Religion
            // Religion text comes from the Religion property through Religion2ReligionText.
            var religionLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label()
                    {
                        Text = "Religion:",
                        FontAttributes = FontAttributes.Bold,
                    },
                    BindingProp(new Label(), Label.TextProperty, new Binding("Religion", converter: (IValueConverter)StaticResource("Religion2ReligionText")))
                }
            };
            #endregion
            #region General look
            // General look text comes from GeneralLook through
            // MatchsGeneralLook2MatchsGeneralLookText; NoWrap keeps the two-word caption on one
            // line.
            var generalLookLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label()
                    {
                        Text = "General look:",
                        FontAttributes = FontAttributes.Bold,
                        LineBreakMode = LineBreakMode.NoWrap
                    },
                    BindingProp(new Label(), Label.TextProperty, new Binding("GeneralLook", converter: (IValueConverter)StaticResource("MatchsGeneralLook2MatchsGeneralLookText")))
                }
            };
            #endregion
            #region Physcis measuments.
            // Physical block: a bold caption over three horizontal rows for height, weight and
            // BMI.
            var physicLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label()
                    {
                        Text = "Physical:",
                        FontAttributes = FontAttributes.Bold,
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label()
                            {
                                // Height is shown without a converter, followed by a literal unit
                                // label.
                                Text = "Height:"
                            },
                            BindingProp(new Label(), Label.TextProperty, new Binding("Height")),
                            new Label()
                            {
                                Text = "Cm"
                            }
                        }
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label()
                            {
                                // Weight is shown the same way, with its own literal unit label.
                                Text = "Weight:"
                            },
                            BindingProp(new Label(), Label.TextProperty, new Binding("Weight")),
                            new Label()
                            {
                                Text = "Kg"
                            }
                        }
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label()
                            {
                                // The first BMI label passes the item's Height and Weight, in that
                                // order, to HeightWeight2Bmi. The label after "my -" feeds the
                                // same converter from the BindingContext of the fifth Grid
                                // ancestor. Counting Grids upward from that label,
                                // grdMatchsAttrControls, grdPLMAttr, grdPLM and the board root are
                                // levels one to four, so level five is the first Grid above the
                                // returned root.
                                Text = "BMI:"
                            },
                            BindingProp(new Label(), Label.TextProperty, new MultiBinding
                            {
                                Converter = (IMultiValueConverter)StaticResource("HeightWeight2Bmi"),
                                Bindings =
                                {
                                    new Binding("Height"),
                                    new Binding("Weight")
                                }
                            }),
                            new Label()
                            {
                                Text = "my -",
                            },
                            BindingProp(new Label(), Label.TextProperty, new MultiBinding
                            {
                                Converter = (IMultiValueConverter)StaticResource("HeightWeight2Bmi"),
                                Bindings =
                                {
                                    new Binding("BindingContext.Height", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Grid), 5)),
                                    new Binding("BindingContext.Weight", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Grid), 5))
                                }
                            })
                        }
                    }
                }
            };
            #endregion
            #region Kids Plans
            // Kids text comes from KidsOption through MatchsKids2MatchsKidsText.
            var kidsLayuot = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label()
                    {
                        Text = "Kids?:",
                        FontAttributes = FontAttributes.Bold,
                        LineBreakMode = LineBreakMode.NoWrap
                    },
                    BindingProp(new Label(), Label.TextProperty, new Binding("KidsOption", converter: (IValueConverter)StaticResource("MatchsKids2MatchsKidsText")))
                }
            };
            #endregion
            #region Diet Plans
            // Diet text comes from Diet through MatchsDiet2MatchsDietText.
            var dietLayuot = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label()
                    {
                        Text = "Diet:",
                        FontAttributes = FontAttributes.Bold,
                        LineBreakMode = LineBreakMode.NoWrap
                    },
                    BindingProp(new Label(), Label.TextProperty, new Binding("Diet", converter: (IValueConverter)StaticResource("MatchsDiet2MatchsDietText")))
                }
            };
            #endregion
            #region DecisionMakingTypecast
            // Two equal star-width columns, since a ColumnDefinition defaults to star width.
            // Literal captions go on the left; on the right an image and a text are both derived
            // from DecisionMakingTypecast through separate converters. SetProp supplies each
            // stack's Grid.Column.
            var DecisionMakingTypecastGrid = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition()
                },
                Children =
                {
                    SetProp(new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        Children =
                        {
                            new Label()
                            {
                                // Literal heading and two literal description lines; only the
                                // right-hand column is bound.
                                Text = "Decision Making Typecast",
                                FontAttributes = FontAttributes.Bold
                            },
                            new Label
                            {
                                Text = "Maximizer(wheigh options)"
                            },
                            new Label()
                            {
                                Text = "Or Satisficer(Fast decide):"
                            }
                        }
                    }, Grid.ColumnProperty, 0),

                    SetProp(new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Start,
                        Children =
                        {
                            BindingProp(new Image(), Image.SourceProperty, new Binding("DecisionMakingTypecast", converter: (IValueConverter)StaticResource("DecisionMakingTypecast2ImageSource"))),
                            BindingProp(new Label(), Label.TextProperty, new Binding("DecisionMakingTypecast", converter: (IValueConverter)StaticResource("MatchsDecisionMakingTypecast2MatchsDecisionMakingTypecastText")))
                        }
                    }, Grid.ColumnProperty, 1)
                }
            };
            #endregion

            // Scroll view holding every attribute row in order, with 20 units between rows.
            // HeightRequest 0 stops the scroll view from asking for its content's height, so its
            // size comes from grdMatchsAttrControls, whose height follows the tag cloud host;
            // taller content scrolls, with the vertical bar always shown.
            grdMatchsAttrControls.Children.Add(
                new ScrollView()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Orientation = ScrollOrientation.Vertical,
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 0,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                    Content = new StackLayout()
                    {
                        Orientation = StackOrientation.Vertical,
                        BackgroundColor = Color.Transparent,
                        Spacing = 20,
                        Margin = new Thickness(0, 0, 0, 0),
                        Children =
                        {
                            emailLayout,
                            birthLayout,
                            areaLayout,
                            genderLayout,
                            religionLayout,
                            generalLookLayout,
                            physicLayout,
                            kidsLayuot,
                            dietLayuot,
                            DecisionMakingTypecastGrid,
                        }
                    }
                }
            );

            // Added after the path and button, so the body draws above the path in row 1.
            attrPathAndMatchsAttrControlGrids.Children.Add(grdMatchsAttrControls);
            #endregion

            #region Likes grid
            // Likes panel, built like the attributes panel: it ignores touches itself while its
            // children still receive them, and it has the same two row heights.
            var grdPLMLikes = new Grid()
            {
                StyleId = "grdPLMLikes",

                BackgroundColor = Color.Transparent,
                InputTransparent = true,
                CascadeInputTransparent = false,
                RowDefinitions =
                {
                    new RowDefinition() { Height = Person.MyTabTitleHeight },
                    new RowDefinition() { Height = GridLength.Auto }
                },
            };
            #region GuidingPath
            // Unmirrored counterpart of pthPLMAttr with a different stroke colour, drawn from this
            // panel's own Width and Height.
            var pthPLMLikes = new Path
            {
                StyleId = "pthPLMLikes",
                Stroke = new SolidColorBrush(Color.FromHex("#900000ff")),

                ScaleX = 1,
            };
            pthPLMLikes.SetBinding(Path.DataProperty, new MultiBinding
            {
                Converter = (IMultiValueConverter)StaticResource("WidthHeight2PathData"),
                ConverterParameter = Person.MyTabTitleHeight,

                Bindings =
                {
                    new Binding("Width", source: grdPLMLikes),
                    new Binding("Height", source: grdPLMLikes)
                }
            });
            grdPLMLikes.Children.Add(pthPLMLikes);
            #endregion
            #region LikesControls
            // Header button of the likes panel, aligned to the start, mirroring the attributes
            // button.
            var buttonLikes = new Button
            {
                Text = "Someone like me\nlike",
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(20, 5, 0, 0),
                BackgroundColor = Color.Transparent,
                FontSize = 16,
                BorderWidth = 0
            };
            // Same command as the attributes button, resolved on the item's binding context.
            buttonLikes.SetBinding(Button.CommandProperty, new Binding("SetMeMainViewCommand", converterParameter: "0"));
            // Pressing this button also calls MatchsLikes_Clicked.
            buttonLikes.Clicked += MatchsLikes_Clicked;
            grdPLMLikes.Children.Add(buttonLikes);
            #endregion

            // The tag cloud host created earlier lands in row 1 here, under the likes header;
            // grdMatchsAttrControls already tracks its Height.
            grdPLMLikes.Children.Add(grdPLMTagsCloudInFrameDataTemplateFirstContainer);
            #endregion

            // grdPLM has no row or column definitions, so both panels share its single cell and
            // overlap.
            grdPLM.Children.Add(attrPathAndMatchsAttrControlGrids);
            // The likes panel is added second and is drawn over the attributes panel; both ignore
            // touches on their own empty areas, letting those touches pass downward.
            grdPLM.Children.Add(grdPLMLikes);
            // The panels go in before the overlays added below, so the rating, star and email
            // button draw above them.
            grdPLMBoardFirstInsidePLMDataTemplate.Children.Add(grdPLM);

            #region Rating
            // Rating badge at the top-left, at 0.8 opacity. InputTransparent with cascading on
            // means neither the badge nor its children take touches, so taps pass through to the
            // board and panels.
            var grdRating = new Grid()
            {
                StyleId = "grdRating",
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                TranslationX = 0,
                TranslationY = 0,
                Margin = new Thickness(0),
                AnchorX = 0,
                AnchorY = 0,
                InputTransparent = true,
                CascadeInputTransparent = true,
                Opacity = 0.8,
                BackgroundColor = Color.Transparent,
                Children =
                {
                    new Image()
                    {
                        // The image fills the badge, and the bound label sits centered over it,
                        // nudged by -1 and -2 units; when SearchMatchRating cannot be resolved,
                        // the label shows the fallback text "0.9".
                        Source = "RatingCircle200y",
                        VerticalOptions = LayoutOptions.Fill,
                        HorizontalOptions = LayoutOptions.Fill
                    },
                    BindingProp(new Label()
                    {
                        FontSize = 70,
                        FontAttributes = FontAttributes.Bold,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        TextColor = Color.Blue,
                        TranslationX = -1,
                        TranslationY = -2
                    }, Label.TextProperty, new Binding("SearchMatchRating") { FallbackValue = "0.9" })
                }
            };
            // Added after grdPLM, so the badge draws above the panels.
            grdPLMBoardFirstInsidePLMDataTemplate.Children.Add(grdRating);
            #endregion

            #region Star
            // Star at the bottom-right; anchors of 1,1 make any scaling pivot on that corner.
            var imgStar = new Image()
            {
                StyleId = "imgStar",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                TranslationX = 0,
                TranslationY = 0,
                Scale = 1,
                AnchorX = 1,
                AnchorY = 1
            };
            // The converter receives IsSearchMatchSelected together with a parameter holding two
            // image names separated by '|', and its result becomes the star's source.
            imgStar.SetBinding(Image.SourceProperty, new Binding("IsSearchMatchSelected",
                converter: (IValueConverter)StaticResource("Bool22ParameterSplitStringArg"),
                converterParameter: "Star160og|Star160o"));
            // Tapping the star runs IsSearcherMatchSelectedCommand from the item's binding
            // context; no event handler is attached to it.
            var starTapGestureRecognizer = new TapGestureRecognizer();
            starTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("IsSearcherMatchSelectedCommand"));
            imgStar.GestureRecognizers.Add(starTapGestureRecognizer);
            grdPLMBoardFirstInsidePLMDataTemplate.Children.Add(imgStar);
            #endregion

            #region Email button
            // Email button at the bottom-left, anchored at its bottom-left corner. It starts at
            // Scale 0, so it stays invisible until something scales it up.
            var ibtnEmail = new ImageButton()
            {
                StyleId = "ibtnEmail",
                Source = "Envelop130110by",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0),
                Opacity = 1,
                Scale = 0,
                Margin = new Thickness(0),
                TranslationX = 0,
                TranslationY = 0,
                AnchorX = 0,
                AnchorY = 1
            };
            // Its input transparency follows its own Scale (Self source) through
            // Scale2InputTransparent, so one value drives both its visibility and, via the
            // converter, whether it takes touches.
            ibtnEmail.SetBinding(VisualElement.InputTransparentProperty, new Binding("Scale",
                converter: (IValueConverter)StaticResource("Scale2InputTransparent"),
                source: new RelativeBindingSource(RelativeBindingSourceMode.Self)));
            // Clicks go to EmailEnlargedPersonButton_Clicked.
            ibtnEmail.Clicked += EmailEnlargedPersonButton_Clicked;
            grdPLMBoardFirstInsidePLMDataTemplate.Children.Add(ibtnEmail);
            #endregion

            #region Names
            // Each card gets its own name scope attached to the root, so the same names can be
            // registered for every item without clashing; registering one name twice in the same
            // scope throws.
            var nameScope = new NameScope();
            NameScope.SetNameScope(grdPLMBoardFirstInsidePLMDataTemplate, nameScope);
            // RegisterName is called through the INameScope interface.
            INameScope names = nameScope;
            // Each registered name equals the element's StyleId, including grdPLMAttr for the
            // attributes panel; FindByName on the root resolves them. The header buttons and the
            // attribute rows are not registered.
            names.RegisterName("grdPLMBoardFirstInsidePLMDataTemplate", grdPLMBoardFirstInsidePLMDataTemplate);
            names.RegisterName("grdPLM", grdPLM);
            names.RegisterName("grdPLMAttr", attrPathAndMatchsAttrControlGrids);
            names.RegisterName("pthPLMAttr", pthPLMAttr);
            names.RegisterName("grdMatchsAttrControls", grdMatchsAttrControls);
            names.RegisterName("grdPLMLikes", grdPLMLikes);
            names.RegisterName("pthPLMLikes", pthPLMLikes);
            names.RegisterName("grdPLMTagsCloudInFrameDataTemplateFirstContainer", grdPLMTagsCloudInFrameDataTemplateFirstContainer);
            names.RegisterName("grdRating", grdRating);
            names.RegisterName("imgStar", imgStar);
            names.RegisterName("ibtnEmail", ibtnEmail);
            #endregion

            // Only the board grid is returned; the panels, overlays and name scope are all
            // reachable through it.
            return grdPLMBoardFirstInsidePLMDataTemplate;
        }
        #endregion
    }
}
