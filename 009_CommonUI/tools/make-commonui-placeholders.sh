#!/bin/sh
# Regenerates 009_CommonUI/Resources placeholders (blank art of the sizes the code uses).
set -e
cd "$(dirname "$0")"
mcs -r:System.Drawing MakePlaceholders.cs -out:/tmp/MakePlaceholders.exe
mono /tmp/MakePlaceholders.exe ../Resources \
  AvatarDefault.png:48x48 LoadingCircle.gif:16x16 ArrowDown.png:9x5 Producteev.png:16x16 AtMention.png:16x16 \
  Minevio.png:16x16 Facebook.png:16x16 Linkedin.png:16x16 Twitter.png:16x16 LogoWhite.png:100x24 \
  ProducteevDefaultAvatar_16.png:16x16 Bars_About_16.png:16x16 Bars_Help_16.png:16x16 Bars_Update_16.png:16x16 \
  Bars_Update_32.png:32x32 Bars_RegionNone_16.png:16x16 Bars_RegionRight_16.png:16x16 Bars_RegionTop_16.png:16x16 \
  Bars_ReportIssue_16.png:16x16 \
  Common13Images.png:78x13 Common16Images.png:128x16 JViewImages.png:208x16 ExtensionsImages.png:256x16 MinevioSmallIcons.png:352x16
