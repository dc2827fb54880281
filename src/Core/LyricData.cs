/*
 * Builds a lyric record from a MessagePack dictionary and then reshapes its lines in place.
 * FromMessagePackObject reads the song metadata and picks one of three unpackers by lyric type.
 * The synced unpackers build a Line → Word → Character tree whose elements are linked by Parent
 * and Previous/Next. It then reads beats and repeated segments, marks chorus lines, and picks one
 * motion script at random. RemoveEmptyLines, CombineLines, MaskChars and ToUpper/ToLower then
 * mutate Lines, and CombineLines and the synced branch of MaskChars walk the word and character
 * children. Times arrive as integer milliseconds or hundredths and are stored as float seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MsgPack;
using UnityEngine;

namespace LyricSpeaker.Core
{
	/// <summary>
	/// 歌詞情報を保持するクラス．
	/// </summary>
	public class LyricData
	{
		/// <summary>
		/// Shared logger; RemoveEmptyLines and MaskChars write line and character counts to it at
		/// debug level.
		/// </summary>
		static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(LyricData));
		/// <summary>
		/// One generator for the whole type, so successive loads of the same song can pick
		/// different motion scripts.
		/// </summary>
		static readonly System.Random random = new System.Random();

		/// <summary>
		/// 歌唱している歌手名
		/// </summary>
		/// <value>歌手名</value>
		public string Artist { get; protected set; }

		/// <summary>
		/// 曲名．
		/// </summary>
		/// <value>曲名</value>
		public string Title { get; protected set; }

		/// <summary>
		/// 曲が収録されているアルバム名．
		/// </summary>
		/// <value>アルバム名</value>
		public string Album { get; protected set; }

		/// <summary>
		/// 曲の長さ．
		/// </summary>
		/// <value>曲の長さ</value>
		public float Duration { get; set; }

		/// <summary>
		/// 楽曲の作詞者．
		/// </summary>
		/// <value>作詞者</value>
		public string Writer { get; protected set; }

		/// <summary>
		/// 楽曲の出版者．
		/// </summary>
		/// <value>出版者</value>
		public string Publisher { get; protected set; }

		/// <summary>
		/// 楽曲の著作権情報．
		/// </summary>
		/// <value>著作権情報</value>
		public string License { get; protected set; }

		public string Language { get; protected set; }

		/// <summary>
		/// petitlyricsで管理されている歌詞のID．
		/// 基本的にURLの一部で記載されている番号と同じ．
		/// </summary>
		/// <value>petitlyricsID</value>
		public string PetitLyricsId { get; protected set; }

		/// <summary>
		/// songleで管理されている歌詞のID
		/// 歌詞の区分・編集した人のアカウント・歌詞IDの順番に「-」（ハイフン）で結合した文字列
		/// PetitLyricsから取得した場合は必ずしもIDがあるわけではない
		/// </summary>
		/// <value>songleID</value>
		public string SongleId { get; protected set; }

		/// <summary>
		/// 歌詞の形式．
		/// </summary>
		/// <value>歌詞の形式</value>
		public LyricType Type { get; protected set; }

		/// <summary>
		/// アニメーションに使用するスクリプト．
		/// </summary>
		/// <value>アニメーション</value>
		/// <remarks>アニメーションスクリプトが存在しない場合はnull．</remarks>
		public MotionInfo Motion { get; protected set; }

		/// <summary>
		/// 歌詞の文字列．
		/// </summary>
		/// <value>歌詞の文字列</value>
		/// <remarks>同期参照のある歌詞では行数．</remarks>
		/// <remarks>同期参照のない歌詞では換行のない1行．</remarks>
		public LyricElement[] Lines { get; protected set; }

		/// <summary>
		/// 歌詞のテキストデータ全部分
		/// </summary>
		/// <value>歌詞のテキストデータ全部分</value>
		public string AllText {
			get {
				// Joins line texts with no separator, so line breaks are not counted; MaskChars
				// takes its length as the total character count.
				return string.Join("", Lines.Select(l => l.Data).ToArray());
			}
		}

		/// <summary>
		/// 拍情報
		/// </summary>
		/// <value>拍情報</value>
		public BeatInfo[] Beats { get; protected set; }

		/// <summary>
		/// 楽曲の繰り返し情報．
		/// </summary>
		/// <value>楽曲の繰り返し情報</value>
		public SegmentInfo[] Segments { get; protected set; }

		/// <summary>
		/// Unpack msgpack object into LyricData instance.
		/// </summary>
		/// <param name="obj">MsgPack Object</param>
		/// <returns>LyricData</returns>
		public static LyricData FromMessagePackObject(MessagePackObjectDictionary obj)
		{
			// These four keys are read without a ContainsKey check, unlike the optional ones
			// below. Duration is integer milliseconds divided by 1000f, e.g. 215500 becomes 215.5
			// seconds. Normalize() applies Unicode form C so that composed and decomposed forms of
			// the same text compare equal.
			var data = new LyricData {
				Artist = obj["artist"].AsString().Normalize(),
				Title =  obj["title"].AsString().Normalize(),
				Album = obj["album"].AsString().Normalize(),
				Duration = (float)(obj["duration"].AsInt32() / 1000f),
			};
			// Optional fields stay null when their key is absent and, unlike the required names,
			// are stored without normalization.
			if (obj.ContainsKey("petitlyrics_id"))
				data.PetitLyricsId = obj["petitlyrics_id"].AsString();
			if (obj.ContainsKey("songle_id"))
				data.SongleId = obj["songle_id"].AsString();
			if (obj.ContainsKey("writer"))
				data.Writer = obj["writer"].AsString();
			if (obj.ContainsKey("publisher"))
				data.Publisher = obj["publisher"].AsString();
			if (obj.ContainsKey("license"))
				data.License = obj["license"].AsString();

			// The lyrics dictionary is required; only its language entry may be missing.
			var lyricObj = obj["lyrics"].AsDictionary();
			data.Language = lyricObj.ContainsKey("lang") ? lyricObj["lang"].AsString() : null;
			// The integer is cast to the enum with no range check, so an unknown value reaches the
			// default branch and throws.
			data.Type = (LyricType)lyricObj["type"].AsInt32();
			switch(data.Type) {
				case LyricType.Text:
					data.Lines = UnpackType1Elements(lyricObj);
					break;
				case LyricType.LineSync:
					data.Lines = UnpackType2Elements(lyricObj);
					break;
				case LyricType.CharacterSync:
					data.Lines = UnpackType3Elements(lyricObj);
					break;
				default:
					throw new Exception(String.Format("Format type {0}({1}) is not supported.", data.Type, (int)data.Type));
			}

			// The structure key and its beats and repetitive_segment keys must be present, but any
			// of them may hold nil to mean no data.
			if (!obj["structure"].IsNil) {
				var structureObj = obj["structure"].AsDictionary();
				if (!structureObj["beats"].IsNil) {
					data.Beats = UnpackBeats(structureObj["beats"]);
				}
				if (!structureObj["repetitive_segment"].IsNil) {
					data.Segments = UnpackSegments(structureObj["repetitive_segment"]);
					// Plain-text lines carry no timing or children, so chorus marking, which needs
					// both, only runs for synced lyrics.
					if (data.Type != LyricType.Text) {
						MarkChorusElements(data);
					}
				}
			}

			// motion_script must be a list; an empty list leaves Motion null.
			var motions = UnpackMotions(obj["motion_script"]);
			if (motions.Length > 0) {
				// choice random one
				data.Motion = motions[random.Next(motions.Length)];
			}

			return data;
		}

		/// <summary>
		/// Each entry is a dictionary with type, version and url; new Uri(string) throws when the
		/// url is not a valid absolute URI.
		/// </summary>
		private static MotionInfo[] UnpackMotions(MessagePackObject motionData)
		{
			var retults = new List<MotionInfo>();
			foreach (var motion in motionData.AsList().Select(m => m.AsDictionary()).ToArray()) {
				retults.Add(new MotionInfo {
					TypeName = motion["type"].AsString(),
					Version = motion["version"].AsString(),
					Uri = new Uri(motion["url"].AsString())
				});
			}
			return retults.ToArray();
		}

		/// <summary>
		/// Character-synced lines: each has a start in milliseconds, its text, and a flat events
		/// list of single-letter tags, each followed by its own arguments. Upper-case tags open a
		/// line, word or character and lower-case ones close it. All times are offsets from the
		/// line start; e.g. start 12000 with "W 0 5 300" gives a word at 12.3 s holding text[0..5).
		/// </summary>
		private static LyricElement[] UnpackType3Elements(MessagePackObjectDictionary lyricData)
		{
			var results = new List<LyricElement>();
			var lines = lyricData["lines"];
			foreach(var line in lines.AsList().Select(l => l.AsDictionary()).ToArray()) {
				var lineElement = new LyricElement {
					Type = LyricElementType.Line,
					Index = results.Count,
					Start = (float)(line["start"].AsInt32() / 1000f),
					Data = line["text"].AsString(),
				};
				// Lines are chained across the whole song; words are chained only within their
				// line and characters within their word, because those lists are reset on close.
				if (results.Count > 0) {
					lineElement.Previous = results.Last();
					results.Last().Next = lineElement;
				}
				results.Add(lineElement);

				var wordElements = new List<LyricElement>();
				var charElements = new List<LyricElement>();
				var events = line["events"];
				// The enumerator is advanced by hand inside each case to consume that tag's
				// arguments, so the list must give every argument in order right after its tag.
				using (var eventIterator = events.AsList().GetEnumerator()) {
					while (eventIterator.MoveNext()) {
						var ev2 = eventIterator.Current.AsString();
						switch(ev2) {
							case "L": {
								// The line-open tag has one argument that is not used; it is
								// skipped so the next loop step reads a tag.
								eventIterator.MoveNext();
								break;
							}
							case "l": {
								eventIterator.MoveNext();
								// Closing the line sets its end and hands it the words collected
								// since it opened.
								lineElement.End = lineElement.Start + (float)(eventIterator.Current.AsInt32() / 1000f);
								lineElement.Children = wordElements.ToArray();
								wordElements = new List<LyricElement>();
								break;
							}
							case "W": {
								eventIterator.MoveNext();
								var sPl = eventIterator.Current.AsInt32();
								eventIterator.MoveNext();
								var dPl = eventIterator.Current.AsInt32();
								eventIterator.MoveNext();
								var ww = (float)(eventIterator.Current.AsInt32() / 1000f);
								// Word start is line start plus its own offset; Data is the
								// substring at position sPl of length dPl in the line text.
								var wordElement = new LyricElement {
									Type = LyricElementType.Word,
									Index = wordElements.Count,
									Start = lineElement.Start + ww,
									Data = lineElement.Data.Substring(sPl, dPl),
									Parent = lineElement
								};
								if (wordElements.Count > 0) {
									wordElement.Previous = wordElements.Last();
									wordElements.Last().Next = wordElement;
								}
								wordElements.Add(wordElement);
								break;
							}
							case "w": {
								eventIterator.MoveNext();
								var ww = (float)(eventIterator.Current.AsInt32() / 1000f);
								// Closes the most recent word, so a "w" must follow its "W" within
								// the same line; the characters gathered since the previous word
								// closed become its children.
								var wordElement = wordElements.Last();
								wordElement.End = lineElement.Start + ww;
								wordElement.Children = charElements.ToArray();
								charElements = new List<LyricElement>();
								break;
							}
							case "C": {
								eventIterator.MoveNext();
								var pl = eventIterator.Current.AsInt32();
								eventIterator.MoveNext();
								var cc = (float)(eventIterator.Current.AsInt32() / 1000f);
								// A character is always one code unit of the line text at position
								// pl, parented to the word opened last, so "C" must come after its
								// "W".
								var charElement = new LyricElement {
									Type = LyricElementType.Character,
									Index = charElements.Count,
									Start = lineElement.Start + cc,
									Data = lineElement.Data.Substring(pl, 1),
									Parent = wordElements.Last()
								};
								if (charElements.Count > 0) {
									charElement.Previous = charElements.Last();
									charElements.Last().Next = charElement;
								}
								charElements.Add(charElement);
								break;
							}
							case "c": {
								eventIterator.MoveNext();
								var cc = (float)(eventIterator.Current.AsInt32() / 1000f);
								// Closes the most recent character with an end relative to the
								// line start.
								var charElement= charElements.Last();
								charElement.End = lineElement.Start + cc;
								break;
							}
						}
					}
				}
			}

			return results.ToArray();
		}

		/// <summary>
		/// Line-synced lines share the type-3 layout, but a "W" carries only position and length
		/// and no time, so each word starts at its line start. Its characters are synthesized one
		/// per code unit with Start and End both 0. "w" still gives the word an end time.
		/// </summary>
		private static LyricElement[] UnpackType2Elements(MessagePackObjectDictionary lyricData)
		{
			var results = new List<LyricElement>();
			var lines = lyricData["lines"];
			foreach(var line in lines.AsList().Select(l => l.AsDictionary()).ToArray()) {
				var lineElement = new LyricElement {
					Type = LyricElementType.Line,
					Index = results.Count,
					Start = (float)(line["start"].AsInt32() / 1000f),
					Data = line["text"].AsString(),
				};
				if (results.Count > 0) {
					lineElement.Previous = results.Last();
					results.Last().Next = lineElement;
				}
				results.Add(lineElement);

				var wordElements = new List<LyricElement>();
				var charElements = new List<LyricElement>();
				var events = line["events"];
				using (var eventIterator = events.AsList().GetEnumerator()) {
					while (eventIterator.MoveNext()) {
						var ev2 = eventIterator.Current.AsString();
						switch(ev2) {
							case "L": {
								eventIterator.MoveNext();
								break;
							}
							case "l": {
								eventIterator.MoveNext();
								lineElement.End = lineElement.Start + (float)(eventIterator.Current.AsInt32() / 1000f);
								lineElement.Children = wordElements.ToArray();
								wordElements = new List<LyricElement>();
								break;
							}
							case "W": {
								eventIterator.MoveNext();
								var sPl = eventIterator.Current.AsInt32();
								eventIterator.MoveNext();
								var dPl = eventIterator.Current.AsInt32();
								var wordElement = new LyricElement {
									Type = LyricElementType.Word,
									Index = wordElements.Count,
									Start = lineElement.Start,
									Data = lineElement.Data.Substring(sPl, dPl),
									Parent = lineElement
								};
								if (wordElements.Count > 0) {
									wordElement.Previous = wordElements.Last();
									wordElements.Last().Next = wordElement;
								}
								wordElements.Add(wordElement);
								// E.g. "W 4 3" on "the cat sat" makes word "cat" with characters
								// c, a, t at Index 0, 1 and 2, chained to each other and parented
								// to that word.
								for (var i = 0; i < dPl; ++i) {
									var charElement = new LyricElement {
										Type = LyricElementType.Character,
										Index = i,
										Start = 0.0f,
										Data = lineElement.Data.Substring(sPl+i, 1),
										Parent = wordElements.Last()
									};
									if (charElements.Count > 0) {
										charElement.Previous = charElements.Last();
										charElements.Last().Next = charElement;
									}
									charElements.Add(charElement);
									charElements.Last().End = 0.0f;
								}
								break;
							}
							case "w": {
								eventIterator.MoveNext();
								var ww = (float)(eventIterator.Current.AsInt32() / 1000f);
								var wordElement = wordElements.Last();
								wordElement.End = lineElement.Start + ww;
								wordElement.Children = charElements.ToArray();
								charElements = new List<LyricElement>();
								break;
							}
						}
					}
				}
			}

			return results.ToArray();
		}

		/// <summary>
		/// Plain-text lyrics are a list of strings; each becomes a Line with Data and Previous/Next
		/// links only, with no times or children assigned.
		/// </summary>
		private static LyricElement[] UnpackType1Elements(MessagePackObjectDictionary lyricData)
		{
			var results = new List<LyricElement>();
			var lines = lyricData["lines"];
			foreach(var line in lines.AsList().Select(l => l.AsString()).ToArray()) {
				var lineElement = new LyricElement {
					Type = LyricElementType.Line,
					Index = results.Count,
					Data = line,
				};
				if (results.Count > 0) {
					lineElement.Previous = results.Last();
					results.Last().Next = lineElement;
				}
				results.Add(lineElement);
			}

			return results.ToArray();
		}

		/// <summary>
		/// ビート情報をアンパックする．
		/// </summary>
		/// <param name="beatData">ビートデータ．</param>
		/// <returns>ビート情報</returns>
		private static BeatInfo[] UnpackBeats(MessagePackObject beatData)
		{
			var results = new List<BeatInfo>();
			// Only the first element of the outer list is read. Each beat is a list where slot 0
			// is the time, stored with no scaling unlike the other times, and slots 2 and 3 are
			// the counts; slot 1 is not read.
			var bars = beatData.AsList()[0];
			foreach(var b in bars.AsList().Select(b => b.AsList()).ToArray()) {
				var beat = new BeatInfo {
					Time = b[0].AsSingle(),
					CountsInBar = b[2].AsInt32(),
					Count = b[3].AsInt32()
				};
				results.Add(beat);
			}

			return results.ToArray();
		}

		/// <summary>
		/// サビ情報をアンパックする．
		/// </summary>
		/// <returns>サビ情報</returns>
		/// <param name="segmentData">サビデータ．</param>
		private static SegmentInfo[] UnpackSegments(MessagePackObject segmentData)
		{
			// A segment dictionary can list several start frames, and one SegmentInfo is emitted
			// per start. Frames and length are in hundredths of a second, and End = start + length
			// − 1.0; e.g. start 1500 and length 2000 give 15.0 to 34.0.
			var results = new List<SegmentInfo>();
			foreach(var s in segmentData.AsList().Select(s => s.AsDictionary()).ToArray()) {
				var isChorus = s["chorus"].AsBoolean();
				var index = s["index"].AsInt32();
				var len = s["segment_length"].AsInt32() * 0.01f;
				foreach(var f in s["start_frames"].AsList().Select(frame => frame.AsInt32() * 0.01f).ToArray()) {
					var segment = new SegmentInfo {
						IsChorus = isChorus,
						Index = index,
						Start =  f,
						End = f + len - 1.0f
					};
					results.Add(segment);
				}
			}

			return results.ToArray();
		}

		/// <summary>
		/// サビである歌詞にマークする
		/// </summary>
		/// <param name="data">Data.</param>
		private static void MarkChorusElements(LyricData data)
		{
			// A line is chorus when its midpoint lies inside any chorus segment, bounds included;
			// e.g. start 30 and Duration 4 give midpoint 32, which falls within 15.0–34.0.
			// Non-chorus lines get IsChorus set to false, but their words and characters are only
			// ever set to true.
			var segments = data.Segments.Where(segment => segment.IsChorus).ToArray();
			for (var li = 0; li < data.Lines.Length; ++li) {
				var line = data.Lines[li];
				var midTime = line.Start + line.Duration * 0.5f;
				line.IsChorus = segments.Any(segment => segment.Start <= midTime && midTime <= segment.End);
				if (line.IsChorus) {
					// Chorus lines must have non-null word and character arrays here, which the
					// type-2 and type-3 unpackers provide.
					for (var wi = 0; wi < line.Children.Length; ++wi) {
						var word = line.Children[wi];
						word.IsChorus = true;
						for (var ci = 0; ci < word.Children.Length; ++ci) {
							word.Children[ci].IsChorus = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// 空っぽの行を削除する
		/// </summary>
		public void RemoveEmptyLines()
		{
			// Lines whose text is empty after trimming are dropped and the survivors are relinked
			// to each other. Their Index values keep their earlier numbers.
			var newLyricElements = new List<LyricElement>();
			for (var i = 0; i < this.Lines.Length; ++i) {
				var line = this.Lines[i];
				if (line.Data.Trim().Length > 0) {
					if (newLyricElements.Count > 0)
						newLyricElements.Last().Next = line;
					line.Previous = newLyricElements.Count == 0 ? null : newLyricElements.Last();
					line.Next = null;
					newLyricElements.Add(line);
				}
			}
			log.DebugFormat("RemoveEmptyLines: {0} -> {1}", Lines.Length, newLyricElements.Count);
			Lines = newLyricElements.ToArray();
		}

		static readonly string[] CONJUNCTIONS = new [] { "and", "that" };

		/// <summary>
		/// 前の行に接続する行を一つの行にまとめる
		/// </summary>
		/// <param name="skipEmptyLine">Skip empty line.</param>
		public void CombineLines(bool skipEmptyLine = true)
		{
			// Uses the built-in rule in IsLowerOrConjunctions and skips blank lines by default.
			CombineLines(IsLowerOrConjunctions, skipEmptyLine);
		}

		/// <summary>
		/// 指定した条件で行をまとめる
		/// </summary>
		/// <param name="skipEmptyLine">Skip empty line.</param>
		public void CombineLines(Func<LyricElement, LyricElement, bool> condition, bool skipEmptyLine = true)
		{
			var newLyricElements = new List<LyricElement>();
			// Lines must hold at least one element. Merged text accumulates on prevLine, so a run
			// of lines that each meets the condition folds into one line.
			var prevLine = this.Lines[0];

			for(var i = 0; i < this.Lines.Length; ++i) {
				var nextLine = this.Lines[i];

				// remove empty line
				if (skipEmptyLine && nextLine.Data.Trim().Length == 0) {
					continue;
				}

				// first line
				if (newLyricElements.Count == 0) {
					newLyricElements.Add(nextLine);
					prevLine = nextLine;
					continue;
				}

				// lower case or conjunctions
				if (condition(prevLine, nextLine)) {
					prevLine.Data += " " + nextLine.Data;
					prevLine.End = nextLine.End;

					// merge words
					var newWords = new List<LyricElement>(prevLine.Children);
					var lastLydix2 = newWords.Last();
					var lastLyric = lastLydix2.Children.Last();
					// The space character sits at the end time of the last character, so it takes
					// no time when played back.
					var whiteSpace = new LyricElement {
						Type = LyricElementType.Character,
						Index = lastLyric.Index + 1,
						Start = lastLyric.End,
						End = lastLyric.End,
						Data = " ",
						IsChorus = lastLyric.IsChorus,
						Parent = lastLydix2,
						Previous = lastLyric
					};
					lastLyric.Next = whiteSpace;
					lastLydix2.Children = lastLydix2.Children.Concat(new [] {whiteSpace}).ToArray();
					lastLydix2.Data += " ";
					lastLydix2.Next = nextLine.Children[0];
					nextLine.Children[0].Previous = lastLydix2;

					// merge
					for (var j = 0; j < nextLine.Children.Length; ++j) {
						var word = nextLine.Children[j];
						word.Index = newWords.Count;
						word.Parent = prevLine;
						newWords.Add(word);
					}
					prevLine.Children = newWords.ToArray();
				}
				// line break
				else {
					newLyricElements.Add(nextLine);
					prevLine = nextLine;
				}
			}

			// fix relation
			for(var i = 0; i < newLyricElements.Count; ++i) {
				var line = newLyricElements[i];
				line.Previous = i > 0 ? newLyricElements[i-1] : null;
				line.Next = (i+1) < newLyricElements.Count ? newLyricElements[i+1] : null;
				line.Index = i;
			}

			Lines = newLyricElements.ToArray();
		}

		public static bool IsLowerOrConjunctions(LyricElement prev, LyricElement next)
		{
			if (next.Children.Length > 0 && prev.Children.Length > 0) {
				if (prev.Data.Length < 40 || next.Children.Length == 1) {
					// lower case starting
					if (char.IsLower(next.Data[0])) {
						return true;
					}
					// starting "I"
					else if (next.Children[0].Data.Trim() == "I") {
						var prevString = prev.Children.Last().Data.Trim();
						if (Array.IndexOf(CONJUNCTIONS, prevString) != -1 || prevString.ToCharArray().Last() == ',') {
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// マスクできる文字数を制限を超えたらマスクする
		/// </summary>
		/// <param name="maskChar">Mask character.</param>
		public void MaskChars(string maskChar = "*")
		{
			// Up to min(150, 17.5% of the total) characters stay readable and every non-whitespace
			// character after that budget is masked. E.g. 400 characters allow 70, while 1000
			// would allow 175 and are capped at 150.
			var actualLength = AllText.Count();
			var maskableLength = Math.Min(150, (int)(actualLength * 0.175));
			log.DebugFormat("MaskChars: total = {0}, allowed = {1}", actualLength, maskableLength);

			switch(Type) {
				case LyricType.Text: {
					foreach (var line in Lines) {
						var len = line.Data.Length;
						// E.g. with 70 allowed and lines of 30, 30 and 30 characters, the first
						// two lines stay whole, the third keeps 10 characters, and every later
						// line is masked in full; whitespace is kept.
						if (len < maskableLength) {
							maskableLength -= len;
						}
						else if (maskableLength > 0) {
							line.Data = line.Data.Substring(0, maskableLength) +
								System.Text.RegularExpressions.Regex.Replace(line.Data.Substring(maskableLength), "\\S", maskChar);
							maskableLength = 0;
						}
						else {
							line.Data = System.Text.RegularExpressions.Regex.Replace(line.Data, "\\S", maskChar);
						}
					}
					break;
				}
				case LyricType.CharacterSync:
				case LyricType.LineSync: {
					// Synced lyrics spend the budget character by character in reading order. Word
					// and line Data are then rebuilt from their characters, so each line ends up
					// holding only the text that belongs to its words.
					foreach (var line in Lines) {
						var builder = new System.Text.StringBuilder();
						foreach (var word in line.Children) {
							var builder2 = new System.Text.StringBuilder();
							foreach (var ch in word.Children) {
								if (maskableLength > 0) {
									maskableLength -= ch.Data.Length;
								}
								else {
									ch.Data = System.Text.RegularExpressions.Regex.Replace(ch.Data, "\\S", maskChar);
								}
								builder2.Append(ch.Data);
							}
							word.Data = builder2.ToString();
							builder.Append(word.Data);
						}
						line.Data = builder.ToString();
					}
					break;
				}
			}
		}

		/// <summary>
		/// 歌詞文を全て大文字にする
		/// </summary>
		public void ToUpper()
		{
			// Each line applies its own case change; the loop adds nothing beyond visiting every
			// line.
			for(var i = 0; i < Lines.Length; ++i) {
				Lines[i].ToUpper();
			}
		}

		/// <summary>
		/// 歌詞文を全て小文字にする
		/// </summary>
		public void ToLower()
		{
			for(var i = 0; i < Lines.Length; ++i) {
				Lines[i].ToLower();
			}
		}

		public override string ToString ()
		{
			// One-line summary for logging; it gives the line count rather than the lyric text.
			return string.Format ("[LyricData: Type={0}, Artist=\"{1}\", Title=\"{2}\", Album=\"{3}\", Duration={4}, Motion={5}, Language={6}, Lines.Length={7}, PetitLyricsId={8}, SongleId={9}, License={10}, Writer={11}, Publisher={12}]", Type, Artist, Title, Album, Duration, Motion, Language, Lines.Length, PetitLyricsId, SongleId, License, Writer, Publisher);
		}
	}
}
