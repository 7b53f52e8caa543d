/// <summary>
/// Hand-written protobuf-net serializers for six data types (GameData, Level, Level.SpecialBlock,
/// Package, Quest, Root), wired into the TypeModel's key-based dispatch. GetKeyImpl maps a runtime
/// type to its position in knownTypes, and Serialize and Deserialize switch on that key to reach
/// the matching static Write or Read overload. Writers emit only non-default members, and nest
/// child objects as sub-items with length prefixes. Readers walk the fields of a message, create
/// the target lazily, append repeated fields to any existing array, and skip unknown fields. Root
/// is the top of the tree: it contains GameData, Packages and Quests, and each Package contains
/// Levels, which contain SpecialBlocks.
/// </summary>
public sealed class DataBuilder : ProtoBuf.Meta.TypeModel {
    public DataBuilder() {
    }

    /// <summary>
    /// The array position of each type is its key, so this order must match the case numbers in
    /// Serialize and Deserialize: GameData 0, Level 1, SpecialBlock 2, Package 3, Quest 4, Root 5.
    /// Reordering or inserting an entry without changing both switches sends values to the wrong
    /// Write or Read overload.
    /// </summary>
    static readonly System.Type[] knownTypes = new System.Type[] { typeof(Data.GameData), typeof(Data.Level), typeof(Data.Level.SpecialBlock), typeof(Data.Package), typeof(Data.Quest), typeof(Data.Root) };

    /// <summary>
    /// Emits only the key string as field 100, and only when it is non-null, so a GameData with a
    /// null key writes an empty message.
    /// </summary>
    static void Write(Data.GameData value, ProtoBuf.ProtoWriter writer) {
        // Only the exact type is accepted; a derived instance goes to ThrowUnexpectedSubtype
        // instead of being written as its base type. The same check opens every Write overload
        // here.
        if (value.GetType() != typeof(Data.GameData)) ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(Data.GameData), value.GetType());
        string key = value.key;
        if (key != null) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(100, ProtoBuf.WireType.String, writer);
            ProtoBuf.ProtoWriter.WriteString(key, writer);
        }
    }

    /// <summary>
    /// The value passed in is either an existing instance to merge into or null. The loop ends when
    /// ReadFieldHeader returns zero or less, which marks the end of the message or of the current
    /// sub-item.
    /// </summary>
    static Data.GameData Read(Data.GameData value, ProtoBuf.ProtoReader reader) {
        int field;
        while ((field = reader.ReadFieldHeader()) > 0) switch (field) {
            case 100: {
                // The instance is created on the first field seen and passed to NoteObject as soon
                // as it exists. Every case and the fallback after the loop repeat this pattern, in
                // this method and in the other Read methods.
                if (value == null) {
                    value = new Data.GameData();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                string key = reader.ReadString();
                // A null result leaves any key already on a merged instance unchanged.
                if (key != null) value.key = key;
                break;
            }
            // Fields with any number except 100 are skipped, but an instance is still created, so
            // unknown data never produces a null result.
            default: {
                if (value == null) {
                    value = new Data.GameData();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                reader.SkipField();
                break;
            }
        }
        // A message with no fields at all still yields a fresh instance, so this method never
        // returns null.
        if (value == null) {
            value = new Data.GameData();
            ProtoBuf.ProtoReader.NoteObject(value, reader);
        }
        return value;
    }

    /// <summary>
    /// Writes field 1 (solution rows), field 2 (colorsetIdx), field 3 (special blocks) and field
    /// 100 (key), in that order. Each member is omitted when it holds its default value.
    /// </summary>
    static void Write(Data.Level value, ProtoBuf.ProtoWriter writer) {
        if (value.GetType() != typeof(Data.Level)) ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(Data.Level), value.GetType());
        byte[][] solution = value.solution;
        if (solution != null) {
            foreach (byte[] row in solution) {
                // Null rows are dropped, so a round trip compacts the array: {r0, null, r2} writes
                // two field-1 entries and reads back as a 2-element solution.
                if (row == null) continue;
                ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.String, writer);
                ProtoBuf.ProtoWriter.WriteBytes(row, writer);
            }
        }
        byte colorsetIdx = value.colorsetIdx;
        // A zero index is not written, so on read the field keeps whatever value the Level
        // constructor gave it.
        if (colorsetIdx != 0) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, writer);
            ProtoBuf.ProtoWriter.WriteByte(colorsetIdx, writer);
        }
        Data.Level.SpecialBlock[] special = value.special;
        if (special != null) {
            foreach (Data.Level.SpecialBlock block in special) {
                // Null blocks are dropped in the same way as null solution rows.
                if (block == null) continue;
                ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.String, writer);
                // The token from StartSubItem must be passed to EndSubItem after the nested Write,
                // so that the block is framed as a length-delimited sub-message under field 3.
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(block, writer);
                Write(block, writer);
                ProtoBuf.ProtoWriter.EndSubItem(token, writer);
            }
        }
        string key = value.key;
        if (key != null) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(100, ProtoBuf.WireType.String, writer);
            ProtoBuf.ProtoWriter.WriteString(key, writer);
        }
    }

    /// <summary>
    /// Rebuilds a Level from fields 1, 2, 3 and 100. The repeated fields are appended to whatever
    /// arrays the passed-in instance already holds.
    /// </summary>
    static Data.Level Read(Data.Level value, ProtoBuf.ProtoReader reader) {
        int field;
        while ((field = reader.ReadFieldHeader()) > 0) switch (field) {
            case 1: {
                if (value == null) {
                    value = new Data.Level();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                // Repeated rows are collected in a batch and then appended to the existing array,
                // so a merge grows the array and does not replace it.
                byte[][] oldItems = value.solution;
                System.Collections.Generic.List<byte[]> newItems = new System.Collections.Generic.List<byte[]>();
                // Capturing the current field number lets TryReadFieldHeader consume the next
                // header only if it carries the same number. A run of adjacent field-1 entries is
                // therefore gathered in one pass, and a different field ends the loop without
                // being lost.
                int fieldNumber = reader.FieldNumber;
                do {
                    // Passing null to AppendBytes gives every row its own new array.
                    newItems.Add(ProtoBuf.ProtoReader.AppendBytes(null, reader));
                } while (reader.TryReadFieldHeader(fieldNumber));
                int oldCount = (oldItems != null) ? oldItems.Length : 0;
                // Example: an existing solution of 2 rows plus a run of 3 new rows gives a
                // 5-element array, with the old rows at 0–1 and the new rows at 2–4. If field 1
                // shows up again after another field, this case runs again and appends once more.
                byte[][] merged = new byte[oldCount + newItems.Count][];
                if (oldCount != 0) oldItems.CopyTo(merged, 0);
                newItems.CopyTo(merged, oldCount);
                if (merged != null) value.solution = merged;
                break;
            }
            case 2: {
                if (value == null) {
                    value = new Data.Level();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                // The value is read as a single byte, matching the WriteByte call in the writer.
                value.colorsetIdx = reader.ReadByte();
                break;
            }
            case 3: {
                if (value == null) {
                    value = new Data.Level();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                // Special blocks are merged with the same collect-then-append steps as solution
                // rows.
                Data.Level.SpecialBlock[] oldItems = value.special;
                System.Collections.Generic.List<Data.Level.SpecialBlock> newItems = new System.Collections.Generic.List<Data.Level.SpecialBlock>();
                int fieldNumber = reader.FieldNumber;
                do {
                    // Each element is a length-prefixed sub-message. The token brackets the nested
                    // Read so the reader stops at the element's end, and it must be ended before
                    // the next header is tried.
                    ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    // Passing null makes each element a new SpecialBlock and never a reused one.
                    Data.Level.SpecialBlock item = Read((Data.Level.SpecialBlock)null, reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    newItems.Add(item);
                } while (reader.TryReadFieldHeader(fieldNumber));
                int oldCount = (oldItems != null) ? oldItems.Length : 0;
                Data.Level.SpecialBlock[] merged = new Data.Level.SpecialBlock[oldCount + newItems.Count];
                if (oldCount != 0) oldItems.CopyTo(merged, 0);
                newItems.CopyTo(merged, oldCount);
                if (merged != null) value.special = merged;
                break;
            }
            case 100: {
                if (value == null) {
                    value = new Data.Level();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                string key = reader.ReadString();
                // A null string leaves the existing key in place.
                if (key != null) value.key = key;
                break;
            }
            default: {
                if (value == null) {
                    value = new Data.Level();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                // Skipping unknown fields keeps a Level readable when the stream holds field
                // numbers that this reader does not handle.
                reader.SkipField();
                break;
            }
        }
        if (value == null) {
            value = new Data.Level();
            ProtoBuf.ProtoReader.NoteObject(value, reader);
        }
        return value;
    }

    /// <summary>
    /// Writes colorIdx (field 1), blockIdx (field 2) and type (field 3), each as a plain value with
    /// no nesting. Zeros and null are omitted.
    /// </summary>
    static void Write(Data.Level.SpecialBlock value, ProtoBuf.ProtoWriter writer) {
        if (value.GetType() != typeof(Data.Level.SpecialBlock)) ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(Data.Level.SpecialBlock), value.GetType());
        int colorIdx = value.colorIdx;
        // A zero colorIdx writes nothing, and the reader then leaves the constructor's value in
        // place.
        if (colorIdx != 0) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, writer);
            ProtoBuf.ProtoWriter.WriteInt32(colorIdx, writer);
        }
        int blockIdx = value.blockIdx;
        if (blockIdx != 0) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, writer);
            ProtoBuf.ProtoWriter.WriteInt32(blockIdx, writer);
        }
        string type = value.type;
        if (type != null) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.String, writer);
            ProtoBuf.ProtoWriter.WriteString(type, writer);
        }
    }

    /// <summary>
    /// Reads the three SpecialBlock fields in any order. If a field appears more than once, the
    /// last value wins, because each occurrence overwrites the member.
    /// </summary>
    static Data.Level.SpecialBlock Read(Data.Level.SpecialBlock value, ProtoBuf.ProtoReader reader) {
        int field;
        while ((field = reader.ReadFieldHeader()) > 0) switch (field) {
            case 1: {
                if (value == null) {
                    value = new Data.Level.SpecialBlock();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                // The value is read as a 32-bit integer, matching WriteInt32 in the writer.
                value.colorIdx = reader.ReadInt32();
                break;
            }
            case 2: {
                if (value == null) {
                    value = new Data.Level.SpecialBlock();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                value.blockIdx = reader.ReadInt32();
                break;
            }
            case 3: {
                if (value == null) {
                    value = new Data.Level.SpecialBlock();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                string text = reader.ReadString();
                // A null string does not clear a type that is already set.
                if (text != null) value.type = text;
                break;
            }
            default: {
                if (value == null) {
                    value = new Data.Level.SpecialBlock();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                // Unknown fields inside a block are skipped up to the sub-item boundary that the
                // caller's StartSubItem set up.
                reader.SkipField();
                break;
            }
        }
        if (value == null) {
            value = new Data.Level.SpecialBlock();
            ProtoBuf.ProtoReader.NoteObject(value, reader);
        }
        return value;
    }

    /// <summary>
    /// Writes fields 1 through 7 in numeric order, then the key as field 100. The Levels are nested
    /// sub-messages, one per non-null entry.
    /// </summary>
    static void Write(Data.Package value, ProtoBuf.ProtoWriter writer) {
        if (value.GetType() != typeof(Data.Package)) ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(Data.Package), value.GetType());
        string name = value.name;
        if (name != null) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.String, writer);
            ProtoBuf.ProtoWriter.WriteString(name, writer);
        }
        string releaseVersion = value.releaseVersion;
        if (releaseVersion != null) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.String, writer);
            ProtoBuf.ProtoWriter.WriteString(releaseVersion, writer);
        }
        bool onSale = value.onSale;
        // Booleans are written only when true, so false and absent look the same on the wire and
        // both read back as the constructor's value.
        if (onSale) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Variant, writer);
            ProtoBuf.ProtoWriter.WriteBoolean(onSale, writer);
        }
        bool onLive = value.onLive;
        if (onLive) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.Variant, writer);
            ProtoBuf.ProtoWriter.WriteBoolean(onLive, writer);
        }
        // The previous and next package names are plain strings under fields 5 and 6, omitted when
        // null.
        string prevPackageName = value.prevPackageName;
        if (prevPackageName != null) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(5, ProtoBuf.WireType.String, writer);
            ProtoBuf.ProtoWriter.WriteString(prevPackageName, writer);
        }
        string nextPackageName = value.nextPackageName;
        if (nextPackageName != null) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(6, ProtoBuf.WireType.String, writer);
            ProtoBuf.ProtoWriter.WriteString(nextPackageName, writer);
        }
        Data.Level[] levels = value.levels;
        if (levels != null) {
            foreach (Data.Level level in levels) {
                // Null levels are skipped, so a round trip removes gaps in the levels array.
                if (level == null) continue;
                ProtoBuf.ProtoWriter.WriteFieldHeader(7, ProtoBuf.WireType.String, writer);
                // Each Level is framed as its own sub-item, so the Write call for Level, along
                // with any SpecialBlock sub-items it opens, stays inside this length prefix.
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(level, writer);
                Write(level, writer);
                ProtoBuf.ProtoWriter.EndSubItem(token, writer);
            }
        }
        string key = value.key;
        if (key != null) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(100, ProtoBuf.WireType.String, writer);
            ProtoBuf.ProtoWriter.WriteString(key, writer);
        }
    }

    /// <summary>
    /// Reads Package fields 1 through 7 and 100. Single-valued fields are overwritten on each
    /// occurrence, and levels are appended to the existing array.
    /// </summary>
    static Data.Package Read(Data.Package value, ProtoBuf.ProtoReader reader) {
        int field;
        while ((field = reader.ReadFieldHeader()) > 0) switch (field) {
            case 1: {
                if (value == null) {
                    value = new Data.Package();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                string text = reader.ReadString();
                if (text != null) value.name = text;
                break;
            }
            case 2: {
                if (value == null) {
                    value = new Data.Package();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                string text = reader.ReadString();
                if (text != null) value.releaseVersion = text;
                break;
            }
            case 3: {
                if (value == null) {
                    value = new Data.Package();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                // ReadBoolean matches the WriteBoolean calls, which only ever emit true.
                value.onSale = reader.ReadBoolean();
                break;
            }
            case 4: {
                if (value == null) {
                    value = new Data.Package();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                value.onLive = reader.ReadBoolean();
                break;
            }
            case 5: {
                if (value == null) {
                    value = new Data.Package();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                string text = reader.ReadString();
                if (text != null) value.prevPackageName = text;
                break;
            }
            case 6: {
                if (value == null) {
                    value = new Data.Package();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                string text = reader.ReadString();
                if (text != null) value.nextPackageName = text;
                break;
            }
            case 7: {
                if (value == null) {
                    value = new Data.Package();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                // Each adjacent run of field-7 entries is read as new Level objects and appended
                // after any levels the instance already has.
                Data.Level[] oldItems = value.levels;
                System.Collections.Generic.List<Data.Level> newItems = new System.Collections.Generic.List<Data.Level>();
                int fieldNumber = reader.FieldNumber;
                do {
                    // The token must be closed after Read(Level) returns, so that the reader moves
                    // past this level's bytes before it tests for another field-7 header.
                    ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    Data.Level item = Read((Data.Level)null, reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    newItems.Add(item);
                } while (reader.TryReadFieldHeader(fieldNumber));
                int oldCount = (oldItems != null) ? oldItems.Length : 0;
                Data.Level[] merged = new Data.Level[oldCount + newItems.Count];
                if (oldCount != 0) oldItems.CopyTo(merged, 0);
                newItems.CopyTo(merged, oldCount);
                if (merged != null) value.levels = merged;
                break;
            }
            case 100: {
                if (value == null) {
                    value = new Data.Package();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                string key = reader.ReadString();
                if (key != null) value.key = key;
                break;
            }
            default: {
                if (value == null) {
                    value = new Data.Package();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                reader.SkipField();
                break;
            }
        }
        if (value == null) {
            value = new Data.Package();
            ProtoBuf.ProtoReader.NoteObject(value, reader);
        }
        return value;
    }

    /// <summary>
    /// Writes index (field 1), brief, name and content (fields 2–4), isHidden (field 5) and the key
    /// (field 100). Each is skipped when it is zero, null or false.
    /// </summary>
    static void Write(Data.Quest value, ProtoBuf.ProtoWriter writer) {
        if (value.GetType() != typeof(Data.Quest)) ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(Data.Quest), value.GetType());
        int index = value.index;
        // An index of zero is omitted, so a quest with index 0 reads back with the constructor's
        // index.
        if (index != 0) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, writer);
            ProtoBuf.ProtoWriter.WriteInt32(index, writer);
        }
        string brief = value.brief;
        if (brief != null) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.String, writer);
            ProtoBuf.ProtoWriter.WriteString(brief, writer);
        }
        string name = value.name;
        if (name != null) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.String, writer);
            ProtoBuf.ProtoWriter.WriteString(name, writer);
        }
        string content = value.content;
        if (content != null) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.String, writer);
            ProtoBuf.ProtoWriter.WriteString(content, writer);
        }
        bool isHidden = value.isHidden;
        // Only a true isHidden is written.
        if (isHidden) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(5, ProtoBuf.WireType.Variant, writer);
            ProtoBuf.ProtoWriter.WriteBoolean(isHidden, writer);
        }
        string key = value.key;
        if (key != null) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(100, ProtoBuf.WireType.String, writer);
            ProtoBuf.ProtoWriter.WriteString(key, writer);
        }
    }

    /// <summary>
    /// Reads the Quest fields in any order; a repeated field overwrites the earlier value.
    /// </summary>
    static Data.Quest Read(Data.Quest value, ProtoBuf.ProtoReader reader) {
        int field;
        while ((field = reader.ReadFieldHeader()) > 0) switch (field) {
            case 1: {
                if (value == null) {
                    value = new Data.Quest();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                value.index = reader.ReadInt32();
                break;
            }
            case 2: {
                if (value == null) {
                    value = new Data.Quest();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                string text = reader.ReadString();
                // Here and in the next two string cases, a null read leaves the existing text in
                // place.
                if (text != null) value.brief = text;
                break;
            }
            case 3: {
                if (value == null) {
                    value = new Data.Quest();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                string text = reader.ReadString();
                if (text != null) value.name = text;
                break;
            }
            case 4: {
                if (value == null) {
                    value = new Data.Quest();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                string text = reader.ReadString();
                if (text != null) value.content = text;
                break;
            }
            case 5: {
                if (value == null) {
                    value = new Data.Quest();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                value.isHidden = reader.ReadBoolean();
                break;
            }
            case 100: {
                if (value == null) {
                    value = new Data.Quest();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                string key = reader.ReadString();
                if (key != null) value.key = key;
                break;
            }
            default: {
                if (value == null) {
                    value = new Data.Quest();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                // Unknown fields are skipped, and the instance is still created.
                reader.SkipField();
                break;
            }
        }
        if (value == null) {
            value = new Data.Quest();
            ProtoBuf.ProtoReader.NoteObject(value, reader);
        }
        return value;
    }

    /// <summary>
    /// Root has no key field. It writes savedata once as field 1, then one entry per non-null
    /// element of packageTables (field 2), colorset (field 3) and quests (field 4).
    /// </summary>
    static void Write(Data.Root value, ProtoBuf.ProtoWriter writer) {
        if (value.GetType() != typeof(Data.Root)) ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(Data.Root), value.GetType());
        Data.GameData savedata = value.savedata;
        if (savedata != null) {
            ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.String, writer);
            // savedata is a single nested message. Its length prefix covers only the key that the
            // GameData Write emits.
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(savedata, writer);
            Write(savedata, writer);
            ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
        Data.Package[] packageTables = value.packageTables;
        if (packageTables != null) {
            foreach (Data.Package package in packageTables) {
                // Null packages are skipped, so the decoded array holds only the non-null entries.
                if (package == null) continue;
                ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.String, writer);
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(package, writer);
                Write(package, writer);
                ProtoBuf.ProtoWriter.EndSubItem(token, writer);
            }
        }
        string[] colorset = value.colorset;
        if (colorset != null) {
            foreach (string color in colorset) {
                // Null colors are dropped, so the colorset reads back shorter by one for each
                // null.
                if (color == null) continue;
                ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.String, writer);
                ProtoBuf.ProtoWriter.WriteString(color, writer);
            }
        }
        Data.Quest[] quests = value.quests;
        if (quests != null) {
            foreach (Data.Quest quest in quests) {
                if (quest == null) continue;
                ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.String, writer);
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(quest, writer);
                Write(quest, writer);
                ProtoBuf.ProtoWriter.EndSubItem(token, writer);
            }
        }
    }

    /// <summary>
    /// Top-level reader. The nested Read calls each run inside a sub-item token, so nested messages
    /// are decoded recursively through Package, Level and SpecialBlock.
    /// </summary>
    static Data.Root Read(Data.Root value, ProtoBuf.ProtoReader reader) {
        int field;
        while ((field = reader.ReadFieldHeader()) > 0) switch (field) {
            case 1: {
                if (value == null) {
                    value = new Data.Root();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                // The current savedata is passed in so that a second field-1 occurrence merges
                // into the same GameData: a first message setting key "a" followed by one with no
                // key leaves the key at "a".
                Data.GameData savedata = Read(value.savedata, reader);
                ProtoBuf.ProtoReader.EndSubItem(token, reader);
                // The GameData Read never returns null, so after any field-1 occurrence savedata
                // always holds an instance.
                if (savedata != null) value.savedata = savedata;
                break;
            }
            case 2: {
                if (value == null) {
                    value = new Data.Root();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                // Packages follow the same collect-then-append pattern as levels, with each
                // element read into a new Package.
                Data.Package[] oldItems = value.packageTables;
                System.Collections.Generic.List<Data.Package> newItems = new System.Collections.Generic.List<Data.Package>();
                int fieldNumber = reader.FieldNumber;
                do {
                    ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    Data.Package item = Read((Data.Package)null, reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    newItems.Add(item);
                } while (reader.TryReadFieldHeader(fieldNumber));
                int oldCount = (oldItems != null) ? oldItems.Length : 0;
                Data.Package[] merged = new Data.Package[oldCount + newItems.Count];
                if (oldCount != 0) oldItems.CopyTo(merged, 0);
                newItems.CopyTo(merged, oldCount);
                if (merged != null) value.packageTables = merged;
                break;
            }
            case 3: {
                if (value == null) {
                    value = new Data.Root();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                string[] oldItems = value.colorset;
                System.Collections.Generic.List<string> newItems = new System.Collections.Generic.List<string>();
                int fieldNumber = reader.FieldNumber;
                do {
                    // Strings are appended as returned, without the null filter that the
                    // single-string fields use.
                    newItems.Add(reader.ReadString());
                } while (reader.TryReadFieldHeader(fieldNumber));
                int oldCount = (oldItems != null) ? oldItems.Length : 0;
                // Example: 4 existing colors plus a run of 2 read here gives a 6-element array,
                // with the new colors at indexes 4 and 5.
                string[] merged = new string[oldCount + newItems.Count];
                if (oldCount != 0) oldItems.CopyTo(merged, 0);
                newItems.CopyTo(merged, oldCount);
                if (merged != null) value.colorset = merged;
                break;
            }
            case 4: {
                if (value == null) {
                    value = new Data.Root();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                Data.Quest[] oldItems = value.quests;
                System.Collections.Generic.List<Data.Quest> newItems = new System.Collections.Generic.List<Data.Quest>();
                int fieldNumber = reader.FieldNumber;
                do {
                    // Each quest is a nested message, bracketed by the token so that its fields
                    // are read only up to its own length.
                    ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                    Data.Quest item = Read((Data.Quest)null, reader);
                    ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    newItems.Add(item);
                } while (reader.TryReadFieldHeader(fieldNumber));
                int oldCount = (oldItems != null) ? oldItems.Length : 0;
                Data.Quest[] merged = new Data.Quest[oldCount + newItems.Count];
                if (oldCount != 0) oldItems.CopyTo(merged, 0);
                newItems.CopyTo(merged, oldCount);
                if (merged != null) value.quests = merged;
                break;
            }
            default: {
                if (value == null) {
                    value = new Data.Root();
                    ProtoBuf.ProtoReader.NoteObject(value, reader);
                }
                // Unknown top-level fields are skipped, so the other Root fields are still read.
                reader.SkipField();
                break;
            }
        }
        if (value == null) {
            value = new Data.Root();
            ProtoBuf.ProtoReader.NoteObject(value, reader);
        }
        return value;
    }

    /// <summary>
    /// Looks the type up by position in knownTypes; any type not in the array gives -1, and an
    /// exact type match is needed.
    /// </summary>
    protected override int GetKeyImpl(System.Type key) {
        return ((System.Collections.IList)knownTypes).IndexOf(key);
    }

    /// <summary>
    /// Casts value to the type for this key and calls the matching Write. A key outside 0–5 matches
    /// no case and writes nothing.
    /// </summary>
    protected override void Serialize(int key, object value, ProtoBuf.ProtoWriter dest) {
        switch (key) {
            case 0:
                Write((Data.GameData)value, dest);
                break;
            case 1:
                Write((Data.Level)value, dest);
                break;
            case 2:
                Write((Data.Level.SpecialBlock)value, dest);
                break;
            case 3:
                Write((Data.Package)value, dest);
                break;
            case 4:
                Write((Data.Quest)value, dest);
                break;
            case 5:
                Write((Data.Root)value, dest);
                break;
        }
    }

    /// <summary>
    /// Passes value, which may be null or an existing instance to merge into, to the matching Read.
    /// A key outside 0–5 returns null without reading anything.
    /// </summary>
    protected override object Deserialize(int key, object value, ProtoBuf.ProtoReader source) {
        switch (key) {
            case 0:
                return Read((Data.GameData)value, source);
            case 1:
                return Read((Data.Level)value, source);
            case 2:
                return Read((Data.Level.SpecialBlock)value, source);
            case 3:
                return Read((Data.Package)value, source);
            case 4:
                return Read((Data.Quest)value, source);
            case 5:
                return Read((Data.Root)value, source);
            default:
                return null;
        }
    }
}
