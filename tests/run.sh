#!/usr/bin/env bash
# End-to-end test of both sites: builds and serves them with start.sh, then uses them over HTTP as
# a browser does and reads the slides of the decks that come back.
cd "$(dirname "$0")/.."
site=src/EmployeeTraining
et=http://127.0.0.1:8080
work=$(mktemp -d)
./start.sh > "$work/start.log" 2>&1 &
server=$!
restore() { [ -f "$work/Team.csv" ] && mv "$work/Team.csv" "$site/data/Team.csv"; }
trap 'restore; kill $server; wait $server; rm -rf "$work"' EXIT
for i in $(seq 120); do
  curl -sf -o /dev/null $et/ && curl -sf -o /dev/null http://127.0.0.1:8081/ && break
  sleep 1
done

passed=0; failed=0
check() {
  if [ "$2" == "$3" ]; then passed=$((passed + 1)); else failed=$((failed + 1)); printf 'FAIL %s\n  want: %s\n  got:  %s\n' "$1" "$3" "$2"; fi
}
has() { grep -qF -- "$2" <<< "$1" && echo yes || echo no; }

# Gets the page, then posts its form back with the RunReport button; the body goes to $work/out.
click() {
  local page field args=()
  page=$(curl -s "$1")
  for field in __VIEWSTATE __EVENTVALIDATION; do
    args+=(--data-urlencode "$field=$(grep -o "id=\"$field\" value=\"[^\"]*\"" <<< "$page" | cut -d'"' -f4)")
  done
  curl -s -D "$work/headers" -o "$work/out" "${args[@]}" --data-urlencode "RunReport=Run report" "$1"
}

# Each slide of $work/out in the deck's order, its texts joined by |, one line a slide.
slides() {
  local id target rels
  rels=$(unzip -p "$work/out" ppt/_rels/presentation.xml.rels)
  for id in $(unzip -p "$work/out" ppt/presentation.xml | grep -o '<p:sldId [^>]*>' | grep -o 'r:id="[^"]*"' | cut -d'"' -f2); do
    target=$(grep -o "<Relationship [^>]*Id=\"$id\"[^>]*>" <<< "$rels" | grep -o 'Target="[^"]*"' | cut -d'"' -f2)
    unzip -p "$work/out" "ppt/$target" | grep -o '<a:t>[^<]*</a:t>' | sed 's/<[^>]*>//g' | paste -sd'|'
  done
}

# The rows of a data file as the templates show them, joined by |: "first - second" or "first: second".
rows() { tail -n +2 "$site/data/$1" | sed -E "s/^([^,]*),\"?([^\"]*)\"?\$/\\1$2\\2/" | sed -n "${3:-1,\$}p" | paste -sd'|'; }

deck() { check "$1 file" "$(grep -io "filename=$1" "$work/headers")" "filename=$1"; }

page=$(curl -s $et/)
for link in templates/Part1.aspx Part2.aspx templates/Part3.aspx; do
  check "landing page links $link" "$(has "$page" "href=\"$link\"")" yes
done

click $et/templates/Part1.aspx
deck Part1_Output.pptx
check "Part1 slides" "$(slides)" "Welcome|Dana Fielding|Development
Your Team|$(rows Team.csv ' - ')"
image=$(unzip -p "$work/out" ppt/slides/_rels/slide1.xml.rels | grep -o 'Target="../media/[^"]*"' | cut -d/ -f3 | tr -d '"')
check "Part1 logo" "$(unzip -p "$work/out" "ppt/media/$image" | cmp - "$site/data/logo.png" && echo same)" same

click $et/Part2.aspx
deck Part2_Output.pptx
history() { echo "Company History|$(rows CompanyHistory.csv ': ' "$1")|Products|$(rows Products.csv ' - ' "$2")"; }
part2="$(slides | head -2)
$(history 1,8 1,2)
$(history 9,16 3,4)
$(history 17,20 5)"
check "Part2 slides" "$(slides)" "$part2"
check "Part2 keeps quoted commas" "$(has "$part2" "2007: Offices opened in Austin, Texas")" yes

click $et/templates/Part3.aspx
deck part3_OutPut.pptx
check "Part3 slide count" "$(slides | wc -l)" 13
check "Part3 starts with Part2's slides" "$(slides | head -5)" "$part2"
check "Part3 department slides" "$(slides | tail -4)" "Team Members|$(rows TeamMembers.csv ': ')
Agile Development / Scrum|$(rows Agile.csv ': ')
Resources and Utilities|$(rows Resources.csv ': ')
Expectations|$(rows Expectations.csv ': ')"

# Team.csv is set aside and replaced in turn; the page shows each failure on ErrorLabel.
mv "$site/data/Team.csv" "$work/Team.csv"
click $et/templates/Part1.aspx
check "missing file is no deck" "$(grep -ic '^content-type: text/html' "$work/headers")" 1
check "missing file message" "$(grep -o '<span id="ErrorLabel">Could not find file[^<]*Team.csv' "$work/out" | wc -l)" 1
printf 'Name,Role\nAlex Moreno,Team Lead\n' > "$site/data/Team.csv"
click $et/templates/Part1.aspx
check "unbound field message" "$(grep -o '<span id="ErrorLabel">[^<]*%%=Team.Title' "$work/out" | wc -l)" 1
printf 'Name,Title\n' > "$site/data/Team.csv"
click $et/templates/Part1.aspx
check "header-only file gives no rows" "$(slides | tail -1)" "Your Team"
restore

page=$(curl -s http://127.0.0.1:8081/)
check "master layout with start page" "$(tr -d '\n' <<< "$page" | grep -o '<form[^>]*id="ctl00_form1">.*<h1>Word Nesting and Grouping</h1>.*<div>Nested[^<]*</div>' | wc -l)" 1

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
