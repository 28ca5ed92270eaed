#!/bin/sh
# Regenerates 007_EltaRel/Resources placeholders (blank art of the sizes the code uses) for EltaRel.Properties.Resources.
set -e
cd "$(dirname "$0")"
mcs -r:System.Drawing MakePlaceholders.cs -out:/tmp/MakePlaceholders.exe
out=../../007_EltaRel/Resources
bars=""
for n in AttachFromMinevio ConvertEmail Create DirectMessage Discussion MinevioOff PrivateDiscussion StatusUpdate UploadAttachments Streams Producteev; do
  bars="$bars Bars_${n}_16.png:16x16 Bars_${n}_32.png:32x32"
done
mono /tmp/MakePlaceholders.exe $out $bars Bars_Options_16.png:16x16 Bars_Create2013_32.png:32x32 Bars_Streams2013_32.png:32x32 \
  Bars_ProducteevConvert.png:32x32 Bars_ProducteevTask.png:32x32 \
  Icon_AttachFromMinevio.ico:16x16 Icon_StatusUpdate.ico:16x16 Icon_DirectMessage.ico:16x16 Icon_EntityEditor.ico:16x16 \
  Icon_UploadAttachments.ico:16x16 Icon_Producteev.ico:16x16 \
  ArrowDown.png:9x5 ArrowRight.png:5x9 ArrowRight2.png:5x9 ArrowUpLeft.png:12x12 Clip.png:16x16 Discussions.png:16x16 \
  Easter_SolvatraIcon.png:32x32 Easter_SolvatraLogo.png:120x40 Easter_Team.png:300x200 EditArrow.png:40x40 EmailIcon.png:16x16 \
  LinkedinBadge.png:16x16 OpenOnline.png:16x16 PencilGrey.png:16x16 Plus.png:12x12 ProducteevDefaultAvatar_48.png:48x48 \
  Social.png:256x49 Streams.png:56x28 MinevioBigIcons.png:1675x25 \
  Tour_BG.png:700x450 Tour_Circle.png:12x12 Tour_CircleFull.png:12x12 Tour_NextArrow.png:24x24 Tour_x.png:16x16 \
  Tour_Laptop.png:300x200 Tour_BigV.png:80x80 Tour_CheckBox.png:24x24 Tour_Page1.png:400x260 Tour_Page2.png:400x260 \
  Tour_Page3.png:400x260 Tour_Page4.png:400x260 Tour_Page5.png:400x260 Tour_ExportArrow.png:60x40
# The mail template PostComponent writes to MinevioTemplate.oft: an empty HTML message.
printf 'Subject: \r\nMIME-Version: 1.0\r\nContent-Type: text/html; charset=utf-8\r\n\r\n<html><body></body></html>\r\n' > $out/MinevioTemplate.oft
