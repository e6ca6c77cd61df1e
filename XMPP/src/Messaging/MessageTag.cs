/*
 * Wraps a message stanza and exposes its body, subject, thread and parent-thread values as string
 * properties that read and write the stanza's child tags in place. Each text property finds the
 * first child with its tag name, then the first content-type node inside that child. Reads return
 * null when either one is missing. Writes create only what is missing and otherwise overwrite, so
 * repeated assignments keep a single element. ParentThread uses the same thread element as Thread,
 * but stores its value as the element's parent attribute rather than as content.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XMPP.Messaging
{
    public class MessageTag : Stanza
    {
        /// <summary>
        /// This assignment goes through the hiding StanzaType property below, so each new instance
        /// starts out as a message stanza.
        /// </summary>
        public MessageTag()
        {
            StanzaType = StanzaTypes.Message;
        }

        /// <summary>
        ///     Override Message Stanza Type
        /// </summary>
        public new string StanzaType
        {
            get { return base.StanzaType; }

            // The assigned value is ignored and the message type is always stored. Because the
            // property hides rather than overrides, an assignment made through a Stanza or XmlTag
            // reference reaches the base property instead.
            set { base.StanzaType = StanzaTypes.Message; }
        }

        public string Body
        {
            get
            {
                string body = null;

                // IndexOf on the FirstOrDefault result gives -1 when no body child exists, because
                // the null it returns is not in the list. Only the first body child is ever read
                // or written.
                int bodyid = Children.IndexOf(Children.FirstOrDefault(x => x.TagName.Equals("body")));
                if (bodyid > -1)
                {
                    // Only content-type children count, so any other child inside body is skipped.
                    // If there are several content nodes, only the first is returned.
                    int bodycontentid = Children[bodyid].Children.IndexOf(Children[bodyid].Children.FirstOrDefault(x => x.TagType == XML.XmlTagType.Content));
                    if (bodycontentid > -1)
                    {
                        body = Children[bodyid].Children[bodycontentid].Content;
                    }
                }
                return body;
            }
            set
            {
                int bodyid = Children.IndexOf(Children.FirstOrDefault(x => x.TagName.Equals("body")));
                // Example: on a fresh message, setting Body to "hi" appends a body element holding
                // one content node "hi". Setting it to "bye" then takes the last branch and
                // overwrites that node, leaving one body element.
                if (bodyid < 0)
                {
                    Children.Add(new XML.XmlTag
                    {
                        TagName = "body",
                        IsClosed = true,
                        Children = new List<XML.XmlTag>()
                        {
                            new XML.XmlTag
                            {
                                TagType = XML.XmlTagType.Content,
                                Content = value
                            }
                        }
                    });
                }
                else
                {
                    int bodycontentid = Children[bodyid].Children.IndexOf(Children[bodyid].Children.FirstOrDefault(x => x.TagType == XML.XmlTagType.Content));
                    // A body element that exists but has no content node gets one appended, rather
                    // than a second body element being added.
                    if (bodycontentid < 0)
                    {
                        Children[bodyid].Children.Add(new XML.XmlTag
                        {
                            TagType = XML.XmlTagType.Content,
                            Content = value
                        });
                    }
                    else
                    {
                        Children[bodyid].Children[bodycontentid].Content = value;
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup and create-or-overwrite steps as Body, applied to the first subject child.
        /// </summary>
        public string Subject
        {
            get
            {
                string subject = null;

                int subjectid = Children.IndexOf(Children.FirstOrDefault(x => x.TagName.Equals("subject")));
                if (subjectid > -1)
                {
                    int subjectcontentid = Children[subjectid].Children.IndexOf(Children[subjectid].Children.FirstOrDefault(x => x.TagType == XML.XmlTagType.Content));
                    if (subjectcontentid > -1)
                    {
                        subject = Children[subjectid].Children[subjectcontentid].Content;
                    }
                }
                return subject;
            }
            set
            {
                int subjectid = Children.IndexOf(Children.FirstOrDefault(x => x.TagName.Equals("subject")));
                if (subjectid < 0)
                {
                    Children.Add(new XML.XmlTag
                    {
                        TagName = "subject",
                        IsClosed = true,
                        Children = new List<XML.XmlTag>()
                        {
                            new XML.XmlTag
                            {
                                TagType = XML.XmlTagType.Content,
                                Content = value
                            }
                        }
                    });
                }
                else
                {
                    int subjectcontentid = Children[subjectid].Children.IndexOf(Children[subjectid].Children.FirstOrDefault(x => x.TagType == XML.XmlTagType.Content));
                    if (subjectcontentid < 0)
                    {
                        Children[subjectid].Children.Add(new XML.XmlTag
                        {
                            TagType = XML.XmlTagType.Content,
                            Content = value
                        });
                    }
                    else
                    {
                        Children[subjectid].Children[subjectcontentid].Content = value;
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as Body, applied to the first thread child. ChatSession's SendMessage assigns
        /// its ThreadId through this property.
        /// </summary>
        public string Thread
        {
            get
            {
                string thread = null;

                int threadid = Children.IndexOf(Children.FirstOrDefault(x => x.TagName.Equals("thread")));
                if (threadid > -1)
                {
                    int threadcontentid = Children[threadid].Children.IndexOf(Children[threadid].Children.FirstOrDefault(x => x.TagType == XML.XmlTagType.Content));
                    if (threadcontentid > -1)
                    {
                        thread = Children[threadid].Children[threadcontentid].Content;
                    }
                }
                return thread;
            }
            set
            {
                int threadid = Children.IndexOf(Children.FirstOrDefault(x => x.TagName.Equals("thread")));
                if (threadid < 0)
                {
                    Children.Add(new XML.XmlTag
                    {
                        TagName = "thread",
                        IsClosed = true,
                        Children = new List<XML.XmlTag>()
                        {
                            new XML.XmlTag
                            {
                                TagType = XML.XmlTagType.Content,
                                Content = value
                            }
                        }
                    });
                }
                else
                {
                    int threadcontentid = Children[threadid].Children.IndexOf(Children[threadid].Children.FirstOrDefault(x => x.TagType == XML.XmlTagType.Content));
                    if (threadcontentid < 0)
                    {
                        Children[threadid].Children.Add(new XML.XmlTag
                        {
                            TagType = XML.XmlTagType.Content,
                            Content = value
                        });
                    }
                    else
                    {
                        Children[threadid].Children[threadcontentid].Content = value;
                    }
                }
            }
        }

        /// <summary>
        /// Reads and writes the parent attribute of the same first thread element that Thread uses,
        /// so both values land on one element when both are set.
        /// </summary>
        public string ParentThread
        {
            get
            {
                string parent = null;

                int threadid = Children.IndexOf(Children.FirstOrDefault(x => x.TagName.Equals("thread")));
                if (threadid > -1)
                {
                    // Returns null when there is no thread element or it has no parent attribute.
                    // The thread's content node plays no part here.
                    if (Children[threadid].Attributes.ContainsKey("parent"))
                    {
                        parent = Children[threadid].Attributes["parent"];
                    }
                }
                return parent;
            }
            set
            {
                int threadid = Children.IndexOf(Children.FirstOrDefault(x => x.TagName.Equals("thread")));
                if (threadid < 0)
                {
                    // With no thread element yet, one is created carrying only the parent
                    // attribute and no content node. A later Thread assignment finds this element
                    // by tag name instead of creating a second one.
                    Children.Add(new XML.XmlTag
                    {
                        TagName = "thread",
                        IsClosed = true,
                        Attributes = new Dictionary<string, string>
                        {
                            { "parent", value }
                        }
                    });
                }
                else
                {
                    // An existing parent value is overwritten in place, since Add on a Dictionary
                    // throws for a key that is already present.
                    if (Children[threadid].Attributes.ContainsKey("parent"))
                    {
                        Children[threadid].Attributes["parent"] = value;
                    }
                    else
                    {
                        Children[threadid].Attributes.Add("parent", value);
                    }
                }
            }
        }
    }
}
